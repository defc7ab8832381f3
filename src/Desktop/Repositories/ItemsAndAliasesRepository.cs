/*
 * Resolves scanned codes against one shared set of item and alias rows, and each lookup is
 * restricted to DeviceSettings.CurrentCompanyCode. An ItemCode match returns a clone with its
 * alias fields cleared; otherwise the rows whose AliasItemNo matches are returned as stored.
 * FindItems falls back to Find when no candidate item codes are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.Repositories
{
    public class ItemsAndAliasesRepository
    {
	    private static readonly ItemsAndAliasesRepository _instance = new ItemsAndAliasesRepository();
	    private HashSet<ItemWithAlias> _items = new HashSet<ItemWithAlias>();

	    public static ItemsAndAliasesRepository Instance => _instance;
	    public HashSet<ItemWithAlias> Items
	    {
		    get { return _items; }
		    set { _items = value; }
	    }

	    public static List<ItemWithAlias> FindItems(string itemCode, List<string> itemCodes)
	    {
		    var items = new List<ItemWithAlias>();

		    // An empty set gives null, but a populated set with no match gives an empty list.
		    if (!_instance.Items.Any()) return null;

		    // Find by ItemCode
		    var itemWithAlias =
			    Instance.Items.FirstOrDefault(i =>
				    i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
				    && i.ItemCode == itemCode);
			if (itemWithAlias != null)
			{
				// A direct ItemCode match returns a copy of the stored instance with its alias
				// fields cleared.
				itemWithAlias = CloneItem(itemWithAlias);
				itemWithAlias.AliasItemNo = null;
				itemWithAlias.UDF_Alias_Qty = 1;
				itemWithAlias.AliasItemDesc = string.Empty;
				items.Add(itemWithAlias);
				return items;
			}

		    // Find by AliasItemNo
		    if (itemCodes == null || !itemCodes.Any())
		    {
				itemWithAlias = Find(itemCode);
				if (itemWithAlias != null)
					items.Add(itemWithAlias);
				return items;
		    }

		    // Get multiple objects
		    var itemWithAliasInItemCodes = Instance.Items.Where(i =>
				    itemCodes.Any(a => a == i.ItemCode)
				    && i.AliasItemNo == itemCode
				    && i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
			    ).ToList();
		    // When no alias row sits under one of itemCodes, all alias matches for the company are
		    // used: if code X is an alias for A and B, itemCodes [C] gives both rows and [A] gives
		    // only A's row.
		    if (!itemWithAliasInItemCodes.Any())
		    {
				itemWithAliasInItemCodes = Instance.Items.Where(i => 
					i.AliasItemNo == itemCode
					&& i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
				).ToList();
		    }
		    if (itemWithAliasInItemCodes.Any())
		    {
			    items.AddRange(itemWithAliasInItemCodes);
		    }

		    return items;
	    }
	    
	    public static ItemWithAlias Find(string itemCode)
	    {
		    if (!_instance.Items.Any())
				return null;

		    // HasAliasListMultiItems, find by ItemCode or AliasItemCode
		    var aliasMultiItems = DeviceSettings.HasAliasListMultiItems
			                        ? Instance.Items.Count(i => 
				                          i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
				                          && (i.ItemCode == itemCode || i.AliasItemNo == itemCode))
			                        : 0;
		    // With the flag on, more than one matching company row is treated as ambiguous and
		    // gives null, for example one row with ItemCode X and another with AliasItemNo X.
		    if (aliasMultiItems > 1)
		    {
				return null;
		    }

		    // Find by ItemCode
			var itemWithAlias = Instance.Items.FirstOrDefault(i => 
				i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
				&& i.ItemCode == itemCode);
			// Cloning leaves the stored row's alias fields intact; the alias path below returns
			// the stored row itself.
			if (itemWithAlias != null)
			{
				itemWithAlias = CloneItem(itemWithAlias);
				itemWithAlias.AliasItemNo = null;
				itemWithAlias.UDF_Alias_Qty = 1;
				itemWithAlias.AliasItemDesc = string.Empty;
				return itemWithAlias;
			}

		    // Find by AliasItemCode
		    return Instance.Items.FirstOrDefault(i =>
			    i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
			    && i.AliasItemNo == itemCode);
	    }
	    
	    private static ItemWithAlias CloneItem(ItemWithAlias item)
	    {
		    // MemberwiseClone is protected, so it is reached through reflection; the copy is
		    // shallow.
		    return (ItemWithAlias)typeof(object)
			    .GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)
			    .Invoke(item, null);
	    }

	    public void AddNewRange(List<ItemWithAlias> items)
	    {
		    // An empty set takes every incoming row and skips the checks below.
		    if (!_items.Any())
		    {
				foreach (var i in items)
				{
					_items.Add(i);
				}
				return;
		    }
		    // Keeps rows whose ID is not already stored and whose AliasItemNo differs from their
		    // own ItemCode; incoming rows are not checked against each other.
		    var newItems = items.Where(i => _items.All(r => r.ID != i.ID && i.AliasItemNo != i.ItemCode)).ToList();
		    newItems.ForEach(i => _items.Add(i));
	    }
    }
}
