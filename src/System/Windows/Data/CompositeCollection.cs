/*
 * A read-only list component that registers itself under Key with the cascaded Resources parent on
 * initialization, then cascades itself so nested item components can append to it. Items grows
 * only through AddItem, which stores each item's Value. Reads, searches, copying and enumeration
 * all go straight to that list.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;

namespace System.Windows.Data
{
    public class CompositeCollection : ComponentBase, IResource, IList
    {
        public List<object> Items { get; } = new List<object>(); 

        [CascadingParameter]
        public WpfLayout.Blazor.Resources Parent { get; set; }

        [Parameter] 
        public RenderFragment ChildContent { get; set; }
        [Parameter]
        public string Key { get; set; } = String.Empty;

        protected override void OnInitialized()
        {
            ResourceTree.AddResource(Parent, Key, this);
            base.OnInitialized();
        }

        /// <summary>
        /// Stores the item's Value, not the item itself, in arrival order.
        /// </summary>
        public void AddItem(ICollectionItem collectionItem)
        {            
            Items.Add(collectionItem.Value);
        }

        public int Count => Items.Count;

        public bool IsFixedSize => ((IList)Items).IsFixedSize;

        /// <summary>
        /// Reports read-only even though AddItem can still append, because the IList mutators below
        /// all throw NotSupportedException.
        /// </summary>
        public bool IsReadOnly => true;

        public object? this[int index]
        {
            get
            {
                // Out-of-range indexes throw from the underlying list.
                return Items[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Every IList mutator throws; content comes only from child items through AddItem.
        /// </summary>
        public int Add(object? value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object? value)
        {
            return ((IList)Items).Contains(value);
        }

        public int IndexOf(object? value)
        {
            return ((IList)Items).IndexOf(value);
        }
        
        public void Insert(int index, object? value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object? value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public bool IsSynchronized => ((ICollection)Items).IsSynchronized;

        public object SyncRoot => ((ICollection)Items).SyncRoot;

        public void CopyTo(Array array, int index)
        {
            ((ICollection)Items).CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return ((System.Collections.IEnumerable)Items).GetEnumerator();
        }

        /// <summary>
        /// Only cascades this collection to the child content; it renders no markup of its own.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<CompositeCollection>>(0);
            builder.AddAttribute(1, nameof(CascadingValue<CompositeCollection>.Value), this);
            builder.AddAttribute(2, nameof(CascadingValue<CompositeCollection>.ChildContent), (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(3, ChildContent);
            }));
            builder.CloseComponent();
        }
    }
}
