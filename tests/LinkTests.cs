using System.Linq;
using CoreLib.Connections;
using CoreLib.IniMap;
using Xunit;

namespace Tests
{
    [Collection("link")]
    public class LinkTests
    {
        private readonly LinkFixture link;

        public LinkTests(LinkFixture link)
        {
            this.link = link;
        }

        [Fact]
        public void ReadGivesThePanelsValuesOnTheUiThread()
        {
            BelmevioMap map = Env.NewMap();
            MapItem[] items = map.GetSectionByName("SYSTEM_INFO").Items.ToArray();
            SyncResult r = Sync.Read(link.Conn, items, 0, map);
            Assert.Null(r.ErrMessage);
            Assert.True(r.OnUiThread);
            Assert.Equal(1000, XMapUtils.GetSystemInfoByParamID(map, "Identify0002").GetItemIntValue());
            Assert.Contains(r.Items, i => i.LogicId == "Identify0002");
            Assert.Contains(0, r.Progress);
        }
    }
}
