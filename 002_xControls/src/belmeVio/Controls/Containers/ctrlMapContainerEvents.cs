/*
 * Declares the events this container raises, each with its own delegate type of the usual sender
 * and EventArgs shape.
 */
using System;
using System.ComponentModel;
using CoreLib.IniMap;

namespace belmeVio.Controls.Containers
{
    partial class ctrlMapContainer
    {
        [Category("Action")]
        [Description("Fires when the value is changed")]
        public event ValueChangedEventHandler ValueChanged;
        public delegate void ValueChangedEventHandler(object sender, EventArgs e);

        [Category("Action")]
        [Description("Fires when the item is selected")]
        public event ItemSelectedEventHandler ItemSelected;
        public delegate void ItemSelectedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised with null EventArgs after numRepeat selects another block.
        /// </summary>
        [Category("Action")]
        [Description("Fires when the repeat number change")]
        public event RepeatNumChangedEventHandler RepeatNum;
        public delegate void RepeatNumChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// RequestRead and RequestWrite are raised with the MapItem array to transfer as sender,
        /// not this control.
        /// </summary>
        [Category("Action")]
        [Description("Fires when a READ request is generated")]
        public event RequestReadEventHandler RequestRead;
        public delegate void RequestReadEventHandler(object sender, EventArgs e);

        [Category("Action")]
        [Description("Fires when a WRITE request is generated")]
        public event RequestWriteEventHandler RequestWrite;
        public delegate void RequestWriteEventHandler(object sender, EventArgs e);
    }
}
