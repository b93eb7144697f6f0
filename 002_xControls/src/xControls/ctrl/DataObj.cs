namespace xControls.ctrl
{
	/// <summary>
	/// Data object that holds extra information for the event
	/// </summary>
	public class DataObj
	{
		/// <summary>
		/// Control the event came from; data carries any accompanying payload.
		/// </summary>
		public System.Windows.Forms.Control sender { get; set; }

		public object data {get;set;}
	}
}
