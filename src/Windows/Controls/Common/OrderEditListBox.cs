using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

namespace FSLib.Windows.Controls.Common
{
    [ToolboxItem(true)]
    public class OrderEditListBox : ListBox 
    {
        /// <summary>
        /// 行为有效性更改事件
        /// </summary>
        public event ActionValuableChangedEventHandler ActionValuableChanged;

        /// <summary>
        /// Raised after the base handler, on every selection change, including when the selection
        /// is cleared to -1.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            if (this.ActionValuableChanged != null)
            {
               ActionValuableChanged(this, new ActionValuableChangedEventArgs(new ActionValuableState(this.SelectedIndex, this.Items.Count - 1)));
            }
        }
        public OrderEditListBox():base()
        {
        }

        /// <summary>
        /// This is called only in OwnerDrawVariable mode. A positive ItemHeight gives every entry
        /// that height. Zero, this property's default, leaves the height to the base handling and
        /// MeasureItem subscribers.
        /// </summary>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (this.itemHeight > 0)
            {
                e.ItemHeight = this.itemHeight;
                return;
            }
            base.OnMeasureItem(e);
        }

        /// <summary>
        /// The override keeps the value itself and never calls the base setter, so the height is
        /// applied only through OnMeasureItem. While it is unset (0) the getter gives the base
        /// height, which the base list box's own layout reads (and divides by, under Mono).
        /// </summary>
        [Description("手动指定每个项目的高度")]
        public override int ItemHeight { get { return itemHeight > 0 ? itemHeight : base.ItemHeight; } set { itemHeight = value; } }
        private int itemHeight;

        /// <summary>
        /// OrderMode的项目选择接口
        /// </summary>
        public interface IOrderEditParentContainer
        {
            /// <summary>
            /// 将SelectedItems添加到DestBox
            /// </summary>
            void Add(List<object> SelectedItems, OrderEditListBox DestBox);
            /// <summary>
            /// 将SelectedItems从DestBox中移除
            /// </summary>
            void Remove(List<object> SelectedItems, OrderEditListBox DestBox);
        }

        /// <summary>
        /// OrderMode的项目动作的有效性
        /// </summary>
        public class ActionValuableState
        {
            public int CurrentIndex { get; private set; }
            public int MaxIndex { get; private set; }
            public bool CanMoveUp { get; private set; }
            public bool CanMoveDown { get; private set; }
            /// <summary>
            /// MaxIndex is the last index, so an empty list passes -1. For example, index 0 of
            /// three items gives CanMoveUp false and CanMoveDown true. No selection (-1) turns both
            /// off.
            /// </summary>
            public ActionValuableState(int currentIndex, int maxIndex)
            {
                this.CurrentIndex = currentIndex;
                this.MaxIndex = maxIndex;
                this.CanMoveDown = (currentIndex < maxIndex) && (currentIndex != -1);
                this.CanMoveUp = (currentIndex > 0)&& (currentIndex != -1);
            }
        }

        public class ActionValuableChangedEventArgs : EventArgs
        {
            public ActionValuableState State
            {
                get; private set;
            }

            public ActionValuableChangedEventArgs(ActionValuableState state)
            {
                this.State = state;
            }

            public ActionValuableChangedEventArgs()
            {
            }
        }

        /// <summary>
        /// 项目动作有效性更改事件委托
        /// </summary>
        public delegate void ActionValuableChangedEventHandler(object sender, ActionValuableChangedEventArgs e);

        /// <summary>
        /// 将列表中的选中项移至最后
        /// </summary>
        public void MoveLast()
        {
            if (this.SelectedIndex == -1 || 
                this.SelectedIndex >= this.Items.Count - 1)
            {
                return;
            }
            object obj = this.Items[this.SelectedIndex];
            // The item is removed before it is added, so it is held only once; the selection then
            // goes to the new last index.
            this.Items.RemoveAt(this.SelectedIndex);
            this.Items.Add(obj);
            this.SelectedIndex = this.Items.Count - 1;
        }

        /// <summary>
        /// 将列表中的选中项移至最前
        /// </summary>
        public void MoveFirst()
        {
            if (this.SelectedIndex == -1 ||
                this.SelectedIndex <= 0)
            {
                return;
            }
            object obj = this.Items[this.SelectedIndex];
            this.Items.RemoveAt(this.SelectedIndex);
            this.Items.Insert(0, obj);
            this.SelectedIndex = 0 ;
        }

        /// <summary>
        /// 将列表中的选中项下移
        /// </summary>
        public void MoveForward()
        {
            if (this.SelectedIndex == -1 ||
                this.SelectedIndex >= this.Items.Count - 1)
            {
                return;
            }
            object obj = this.Items[this.SelectedIndex];
            // Swap with the following item, then move the selection with it. The selection change
            // raises ActionValuableChanged, so move buttons follow the new position.
            this.Items[this.SelectedIndex] = this.Items[this.SelectedIndex + 1];
            this.Items[this.SelectedIndex + 1] = obj;
            this.SelectedIndex += 1;
        }

        /// <summary>
        /// 将列表中的选中项上移
        /// </summary>
        public void MoveBackward()
        {
            if (this.SelectedIndex == -1 ||
                this.SelectedIndex <= 0)
            {
                return;
            }
            object obj = this.Items[this.SelectedIndex];
            this.Items[this.SelectedIndex] = this.Items[this.SelectedIndex - 1];
            this.Items[this.SelectedIndex - 1] = obj;
            this.SelectedIndex -= 1;
        }

        /// <summary>
        /// 强制重绘
        /// </summary>
        /// <remarks>
        /// 当DrawMode设置为OwnerDrawVariable时有效
        /// 且MeasureItem中g.FillRectangle不会重绘先前背景，当选中时则重绘
        /// </remarks>
        public void Refresh()
        {
            // RefreshItem drops the entry's measured height (Mono's list box keeps one per item
            // object), and writing the item back into its own slot makes the list box take it in
            // again, which re-measures and redraws that entry. With nothing selected the whole
            // control is repainted instead.
            if (this.SelectedIndex == -1)
            {
                base.Refresh();
                return;
            }
            this.RefreshItem(this.SelectedIndex);
            this.Items[this.SelectedIndex] = this.Items[this.SelectedIndex];
        }

        /// <summary>
        /// 强制事件主连重新计算动作有效性
        /// </summary>
        public void CheckActionState()
        {
            // Sends the same state as a selection change. Call it after editing Items without
            // moving the selection, so MaxIndex matches the new count.
            if (this.ActionValuableChanged != null)
            {
                ActionValuableChanged(this, new ActionValuableChangedEventArgs(new ActionValuableState(this.SelectedIndex, this.Items.Count - 1)));
            }
        }
    }
}
