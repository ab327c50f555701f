using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.Web;

namespace WpfLayout.Blazor
{
  /// <summary>
  /// Record whose equality and hash are written out. Template and Index are part of equality but
  /// not of the hash.
  /// </summary>
  public record ItemContainer<TItem> : IItemContainer where TItem : class
  {
    public ItemContainerGenerator<TItem> Generator { get; }
    public TItem Item { get; }
    object IItemContainer.Item => Item;
    
    private DataTemplate? _Template;
    private int _Index;
    
    public bool HasTemplate => (Template != null);
    public DataTemplate? Template { get => _Template; set => _Template = value; }
    public Type HostType
    {
      get
      {
        // Throws when no template is set; check HasTemplate before reading this.
        Type? hostType = Template?.Layout;
        if (hostType == null)
        {
          throw new NullReferenceException("Invalid data template host type.");
        }
        return hostType;
      }
    }

    /// <summary>
    /// Passed to DynamicComponent as the hosted template's parameters. "Parent" stays null until
    /// SetParent is called.
    /// </summary>
    public Dictionary<string, object?> ParameterDictionary { get; }

    public void SetParent(IDataTemplateParent parent)
    {
      ParameterDictionary["Parent"] = parent;
    }
    
    /// <summary>
    /// Both lists are parallel: entry i in each belongs to column i, and they only grow together in
    /// SetCellTemplate.
    /// </summary>
    private List<DataTemplate?> CellTemplateList = new();
    private List<Dictionary<string, object?>> CellParameterDictionaryList = new();
    
    public bool HasCellTemplate(int column)
    {
      // A negative column passes this check and fails in the List indexer instead.
      if (column >= CellTemplateList.Count)
      {
        throw new ArgumentException("Invalid column number.");
      }
      return CellTemplateList[column] != null;
    }
    
    public DataTemplate? GetCellTemplate(int column)
    {
      if (column >= CellTemplateList.Count)
      {
        throw new ArgumentException("Invalid column number.");
      }
      return CellTemplateList[column];
    }
    
    /// <summary>
    /// Columns must be added in order: column may equal Count to append. With columns 0 and 1 set,
    /// column 2 appends and column 3 throws.
    /// </summary>
    public void SetCellTemplate(int column, DataTemplate? template)
    {
      if (column > CellTemplateList.Count)
      {
        throw new ArgumentException("Invalid column number.");
      }
      if (column == CellTemplateList.Count)
      {
        CellTemplateList.Add(template);
        CellParameterDictionaryList.Add(new()
        {
          ["Parent"] = null,
          ["DataContext"] = Item,
          ["HostReference"] = this,
          ["HostIndex"] = column,
        });
      }
      else
      {
        // Replacing a template keeps the column's existing parameter dictionary, including any
        // parent already set.
        CellTemplateList[column] = template;
      }
    }
    
    public Type GetCellHostType(int column)
    {
      if (column >= CellTemplateList.Count)
      {
        throw new ArgumentException("Invalid column number.");
      }
      Type? hostType = CellTemplateList[column]?.Layout;
      if (hostType == null)
      {
        throw new NullReferenceException("Invalid data template host type.");
      }
      return hostType;
    }
    
    public Dictionary<string, object?> GetCellParameterDictionary(int column)
    {
      if (column >= CellTemplateList.Count)
      {
        throw new ArgumentException("Invalid column number.");
      }
      return CellParameterDictionaryList[column];
    }
    
    public void SetCellParent(int column, IDataTemplateParent parent)
    {
      // Checked against the parameter list, which always has the same length as the template list.
      if (column >= CellParameterDictionaryList.Count)
      {
        throw new ArgumentException("Invalid column number.");
      }
      CellParameterDictionaryList[column]["Parent"] = parent;
    }
    
    // NOTE This index property is not used by Blazor, only by generator for the moment.
    public int Index { get => _Index; private set => _Index = value; }
    /// <summary>
    /// Index has a private setter; the generator renumbers containers through this.
    /// </summary>
    public void SetIndex(int index)
    {
      Index = index;
    }

    // HACK Because of the data template hosting through DynamicComponent, overriding event handler on specified component is not supported.
    // Use this callback in above components (e.g. <tr>) to bypass the current limitation (it is unsure whether it will be fixed by .NET 5.0 release).
    public virtual void OnMouseDown(MouseEventArgs args)
    {
      // Forwards to the generator, which forwards to the owning ItemsControl.
      Generator.OnMouseDown(args, this);
    }
    
    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("ItemContainer");
      builder.Append(" { ");
      if (PrintMembers(builder))
      {
        builder.Append(' ');
      }
      builder.Append('}');
      return builder.ToString();
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
      builder.Append("Generator = ");
      builder.Append(Generator);
      builder.Append(", Item = ");
      builder.Append(Item);
      builder.Append(", HasTemplate = ");
      builder.Append(HasTemplate);
      builder.Append(", Template = ");
      builder.Append(Template);
      builder.Append(", HostType = ");
      builder.Append(HasTemplate ? HostType : null);
      builder.Append(", ParameterDictionary = ");
      builder.Append(ParameterDictionary);
      builder.Append(", Index = ");
      builder.Append(Index);
      return true;
    }
    
    public override int GetHashCode()
    {
        // Dictionary and List members hash by reference, so only containers sharing the same
        // collection instances can be equal. Template and Index change after an insert, so they
        // stay out of the hash and a container keeps its place as a dictionary key.
        return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<ItemContainerGenerator<TItem>>.Default.GetHashCode(Generator)) * -1521134295 + EqualityComparer<TItem>.Default.GetHashCode(Item)) * -1521134295 + EqualityComparer<Dictionary<string, object?>>.Default.GetHashCode(ParameterDictionary)) * -1521134295 + EqualityComparer<List<DataTemplate?>>.Default.GetHashCode(CellTemplateList)) * -1521134295 + EqualityComparer<List<Dictionary<string, object?>>>.Default.GetHashCode(CellParameterDictionaryList));
    }

    public virtual bool Equals(ItemContainer<TItem>? other)
    {
      // The collection members compare by reference. A copy made with "with" shares them and
      // equals its original until Template or Index differs.
      return ReferenceEquals(this, other) || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<ItemContainerGenerator<TItem>>.Default.Equals(Generator, other.Generator) && EqualityComparer<TItem>.Default.Equals(Item, other.Item) && EqualityComparer<DataTemplate?>.Default.Equals(Template, other.Template) && EqualityComparer<Dictionary<string, object?>>.Default.Equals(ParameterDictionary, other.ParameterDictionary) && EqualityComparer<List<DataTemplate?>>.Default.Equals(CellTemplateList, other.CellTemplateList) && EqualityComparer<List<Dictionary<string, object?>>>.Default.Equals(CellParameterDictionaryList, other.CellParameterDictionaryList) && EqualityComparer<int>.Default.Equals(Index, other.Index));
    }
    
    protected virtual Type EqualityContract
    {
        get => typeof(ItemContainer<TItem>);
    }
    
    /// <summary>
    /// HostReference is this container, which lets a hosted template be mapped back to its
    /// container.
    /// </summary>
    public ItemContainer(ItemContainerGenerator<TItem> generator, TItem item, int index)
    {
        Generator = generator; Item = item; Index = index;
        ParameterDictionary = new()
        {
          ["Parent"] = null,
          ["DataContext"] = Item,
          ["HostReference"] = this,
        };
    }
    
    /// <summary>
    /// Shares the original's dictionaries and lists rather than copying them. Their "HostReference"
    /// entries still point at the original.
    /// </summary>
    protected ItemContainer(ItemContainer<TItem> original)
    {
        Generator = original.Generator;
        Item = original.Item;
        _Template = original._Template;
        ParameterDictionary = original.ParameterDictionary;
        CellTemplateList = original.CellTemplateList;
        CellParameterDictionaryList = original.CellParameterDictionaryList;
        _Index = original._Index;
    }
  };
  
  // Wrapper exposing interfaces for which TItem is Any/Not set.
  public class ItemContainerCollection<TItem> : List<ItemContainer<TItem>>, IItemContainerCollection
    where TItem : class
  {
    #region IItemContainerCollection implementation

    /// <summary>
    /// The setter casts, so a container for another TItem throws InvalidCastException.
    /// </summary>
    IItemContainer IList<IItemContainer>.this[int index]
    {
        get => this[index];
        set => this[index] = (ItemContainer<TItem>)value;
    }

    public bool IsReadOnly => false;

    public void Add(IItemContainer item)
    {
      base.Add((ItemContainer<TItem>)item);
    }

    public bool Contains(IItemContainer item)
    {
      return base.Contains((ItemContainer<TItem>)item);
    }

    public void CopyTo(IItemContainer[] array, int arrayIndex)
    {
      // No bounds check; the array needs Count free slots from arrayIndex.
      for (int i = 0; i < this.Count; i++)
      {
        array[arrayIndex + i] = this[i];
      }
    }

    public int IndexOf(IItemContainer item)
    {
      return base.IndexOf((ItemContainer<TItem>)item);
    }

    public void Insert(int index, IItemContainer item)
    {
      base.Insert(index, (ItemContainer<TItem>)item);
    }

    public bool Remove(IItemContainer item)
    {
      return base.Remove((ItemContainer<TItem>)item);
    }

    IEnumerator<IItemContainer> IEnumerable<IItemContainer>.GetEnumerator()
    {
        // Enumerates a snapshot, so the list can change during enumeration through this interface.
        return new List<IItemContainer>(this).GetEnumerator();
    }

    #endregion
  }
  
  public class ItemContainerGenerator<TItem> where TItem : class
  {
    // Internally managed property. MUST NOT be interacted with by external scopes.
    public ItemContainerCollection<TItem> ItemContainerList { get; } = new ItemContainerCollection<TItem>();
    public ItemContainerGenerator(ItemsControl owner) => Owner = owner;
    public ItemsControl Owner { get; }

    // Externally facing property, intended to be consumed via various item containers navigation methods.
    public bool IsEmpty => (ItemContainerList.Count == 0);

    /// <summary>
    /// Replays ItemAdded for containers created before a handler subscribed.
    /// </summary>
    public void NotifyExistingItems()
    {
      foreach (ItemContainer<TItem> itemContainer in this.ItemContainerList)
      {
        ItemAdded?.Invoke(itemContainer);
      }
    }
    
    public delegate void ItemAddedHandler(ItemContainer<TItem> item);
    public event ItemAddedHandler? ItemAdded;

    public delegate void ItemRemovedHandler(ItemContainer<TItem> item);
    public event ItemRemovedHandler? ItemRemoved;

    public delegate void CollectionResetHandler();
    public event CollectionResetHandler? CollectionReset;

    // Align ItemsSource notifications to item container generator.
    // Note: as ItemsControl does not implement INotifyCollectionChanged per se, we won't handle
    // collection notifications as it may yield into unexpected behaviors.

    public void Clear()
    {
      // Fired before the list is emptied, so handlers still see the old containers.
      CollectionReset?.Invoke();
      this.ItemContainerList.Clear();
    }
    public void InsertRange(int startIndex, System.Collections.ICollection collection)
    {
      // Each container is created with its final index. Inserting 2 items at 1 into a list of 4
      // gives new indexes 1 and 2, and the old items 1 to 3 become 3 to 5.
      int curIndex = startIndex;
      foreach (TItem item in collection)
      {
        ItemContainer<TItem> newItemContainer = new ItemContainer<TItem>(this, item, curIndex);
        this.ItemContainerList.Insert(curIndex, newItemContainer);
        ItemAdded?.Invoke(newItemContainer);
        curIndex++;
      }
      // Update indexes in list for items below new insert position.
      for (int itemContainerIndex = curIndex; itemContainerIndex < this.ItemContainerList.Count; itemContainerIndex++)
      {
        this.ItemContainerList[itemContainerIndex].SetIndex(itemContainerIndex);
      }
    }
    public void RemoveRange(int startIndex, System.Collections.ICollection collection)
    {
      // Only collection.Count is used; the removed containers are taken by position, not matched
      // against the collection's items.
      for (int i = 0; i < collection.Count; i++)
      {
        // ItemRemoved fires while each container is still in the list.
        ItemRemoved?.Invoke((ItemContainer<TItem>)this.ItemContainerList[startIndex + i]);
      }
      ItemContainerList.RemoveRange(startIndex, collection.Count);
      // Update indexes in list for items below remove position.
      for (int itemContainerIndex = startIndex; itemContainerIndex < this.ItemContainerList.Count; itemContainerIndex++)
      {
        this.ItemContainerList[itemContainerIndex].SetIndex(itemContainerIndex);
      }
    }
    public void ReplaceRange(int startIndex, System.Collections.ICollection collection)
    {
      // Replaces containers in place, so the count and later indexes are unchanged and no
      // renumbering is needed. startIndex + Count must not exceed the list length.
      for (int i = 0; i < collection.Count; i++)
      {
        ItemRemoved?.Invoke((ItemContainer<TItem>)this.ItemContainerList[startIndex + i]);
      }
      int curIndex = startIndex;
      foreach (TItem item in collection)
      {
        ItemContainer<TItem> newItemContainer = new ItemContainer<TItem>(this, item, curIndex);
        this.ItemContainerList[curIndex] = newItemContainer;
        ItemAdded?.Invoke(newItemContainer);
        curIndex++;
      }
    }

    public static bool EnableLog = false;
    
    /// <summary>
    /// Calls to Log are compiled only in DEBUG builds; EnableLog must also be true.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private static void Log(string message)
    {
      if (EnableLog)
      {
        System.Console.WriteLine("Item Container Generator - " + message);
      }
    }

    // HACK Because of the data template hosting through DynamicComponent, overriding event handler on specified component is not supported.
    // Use this callback in above components to bypass the current limitation (it is unsure whether it will be fixed by .NET 5.0 release).
    public virtual void OnMouseDown(MouseEventArgs args, ItemContainer<TItem> itemContainer)
    {
      Owner.OnMouseDown(args, itemContainer);
    }
  }
}
