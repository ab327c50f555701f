/*
 * A plain object list whose CloseAll closes each MenuItem entry and skips any other object.
 */
using System.Collections.Generic;

namespace System.Windows.Controls;

public class ItemCollection : List<object>
{
	public void CloseAll()
	{
		foreach (var child in this)
		{
			if (child is MenuItem item)
			{
				item.Close();
			}
		}
	}
}
