/*
 * Base for the template managers: keeps templates by id and exports them as a DataTable named
 * after the string given at construction. Subclasses override RegisterTemplate and decide whether
 * to call this version.
 */
using Dalrolin.Data;
using System.Collections.Generic;
using System.Data;

namespace Assets.Scripts.WorldData.Templates
{
	public class TemplateManager
	{
		public TemplateManager(string mainDataTable)
		{
			this._mainDataTable = mainDataTable;
		}

		public virtual void RegisterTemplate(DataTemplate template)
		{
			// A duplicate id throws ArgumentException.
			this._templateLookupById.Add(template.Id, template);
		}

		public virtual DataTemplate GetTemplateByID(int id)
		{
			return this._templateLookupById[id];
		}

		public virtual IEnumerable<DataTemplate> GetAllTemplates()
		{
			return this._templateLookupById.Values;
		}

		public virtual DataTable GetMainDataTable()
		{
			// Columns added by name alone hold strings, so each id is stored as text, and row
			// order follows the dictionary's enumeration.
			DataTable dataTable = new DataTable(this._mainDataTable);
			dataTable.Clear();
			dataTable.Columns.Add("id");
			dataTable.Columns.Add("name");
			dataTable.Columns.Add("desc");
			foreach (KeyValuePair<int, DataTemplate> keyValuePair in this._templateLookupById)
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow["id"] = keyValuePair.Key;
				dataRow["name"] = keyValuePair.Value.Name;
				dataRow["desc"] = keyValuePair.Value.Desc;
				dataTable.Rows.Add(dataRow);
			}
			return dataTable;
		}

		private readonly string _mainDataTable;

		private readonly Dictionary<int, DataTemplate> _templateLookupById = new Dictionary<int, DataTemplate>();
	}
}
