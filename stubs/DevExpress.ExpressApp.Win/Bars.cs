// Stand-in for DevExpress.XtraBars (BarManager, BarItem) and XtraBars.Ribbon (plain replacement, see README).
using System;
using System.Collections.ObjectModel;

namespace DevExpress.XtraBars {
    public enum BarItemPaintStyle { Standard, Caption, CaptionGlyph }

    public class ItemClickEventArgs : EventArgs {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    // One item of a bar (the shell renders each item as a status-bar label).
    public class BarItem {
        string caption;
        public string Caption {
            get => caption;
            set { caption = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
        public BarItemPaintStyle PaintStyle { get; set; }
        public event ItemClickEventHandler ItemDoubleClick;
        internal event EventHandler Changed;
        internal void PerformDoubleClick() => ItemDoubleClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarItems : Collection<BarItem> {
        internal event EventHandler ListChanged;
        protected override void InsertItem(int index, BarItem item) { base.InsertItem(index, item); ListChanged?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); ListChanged?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>
    /// This manager holds only a list of items that the shell shows as status-bar labels. The real
    /// BarManager also owns bars and docking and is attached to a form.
    /// </summary>
    public class BarManager {
        public BarItems Items { get; } = new BarItems();
    }
}

namespace DevExpress.XtraBars.Ribbon {
    public enum RibbonFormStyle { Standard, Ribbon }
}
