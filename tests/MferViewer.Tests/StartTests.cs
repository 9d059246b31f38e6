/*
 * Checks that FrmMain builds its title from the saved AppTitle plus the version and registers
 * exactly one of each of its three data views. It also checks that SortableBindingList sorts by a
 * property descriptor both ascending and descending.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Forms;
using Alvefen.MferViewer.Forms.Component;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class StartTests : TestEnv
    {
        [Fact]
        public void MainWindowTakesTitleFromConfigAndRegistersViews()
        {
            var conf = Conf2.Load();
            conf.AppTitle = "心電図ビューア";
            conf.Save();

            using (var main = new FrmMain())
            {
                // The title is the configured name, one space, then the version.
                Assert.Equal("心電図ビューア 1.0.0", main.Text);
                var views = Get<List<IDataView>>(main, "_dataviews");
                Assert.Equal(3, views.Count);
                Assert.Single(views.OfType<InfoView>());
                Assert.Single(views.OfType<CompWavePanel>());
                Assert.Single(views.OfType<ExpWavePanel>());
            }
        }

        /// <summary>
        /// Public with a public property, so TypeDescriptor can find Name.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
        }

        [Fact]
        public void SortableBindingListSortsByColumnBothWays()
        {
            var list = new SortableBindingList<Item>();
            foreach (var n in new[] { "b", "c", "a" }) { list.Add(new Item { Name = n }); }
            // Sorting is reached through IBindingList, the way a bound grid would call it.
            IBindingList bl = list;
            var prop = TypeDescriptor.GetProperties(typeof(Item))["Name"];

            bl.ApplySort(prop, ListSortDirection.Ascending);
            Assert.Equal("abc", string.Concat(list.Select(i => i.Name)));
            // Sorting in place reorders the list itself, so indexing afterwards sees the
            // descending order.
            bl.ApplySort(prop, ListSortDirection.Descending);
            Assert.Equal("cba", string.Concat(list.Select(i => i.Name)));
            Assert.Equal("c", list[0].Name);
        }
    }
}
