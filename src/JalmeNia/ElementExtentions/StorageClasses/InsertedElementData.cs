/*
 * Keeps pairs linking a related element to an inserted element, and removes a pair by the inserted
 * element's UniqueId.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace JalmeNia.ElementExtentions.StorageClasses {
	public class InsertedElementData {
		public List<InsertedElementDataItem> Items;

		public InsertedElementData() {
			Items = new List<InsertedElementDataItem>();
		}

		public InsertedElementDataItem AddItem(Element RelatedElement,Element InsertedElement) {
			InsertedElementDataItem item = new InsertedElementDataItem();
			item.RelatedElement = RelatedElement;
			item.InsertedElement = InsertedElement;
			this.AddItem(item);
			return item;
		}
		public void AddItem(InsertedElementDataItem item) { 
			// Items is a public field and may have been set to null, so the list is recreated
			// first.
			if(Items == null) Items = new List<InsertedElementDataItem>();
			Items.Add(item);
		}
		public void Delete(Element Inserted) {
			if(Items != null) {
				foreach(InsertedElementDataItem tmp in Items) {
					if(tmp.InsertedElement.UniqueId == Inserted.UniqueId) {
						// Only the first match is removed; returning straight after Remove keeps
						// the foreach from continuing over the changed list.
						Items.Remove(tmp);
						return;
					}
				}
			}
		}
	}
}
