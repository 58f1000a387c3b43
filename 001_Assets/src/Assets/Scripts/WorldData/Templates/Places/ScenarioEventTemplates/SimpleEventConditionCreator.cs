using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    /// <summary>
    /// Finds the shared condition templates (time windows, survivor counts, ...) that the content
    /// data attaches to an event, by the condition's flag.
    /// </summary>
    public static class SimpleEventConditionCreator
    {
        /// <summary>
        /// Conditions are looked up in the loaded event template manager, so the condition
        /// templates must be registered before events configure their conditions.
        /// </summary>
        public static List<ICondition> GetConditions(BaseEventTemplate template)
        {
            var conditions = new List<ICondition>();
            var table = new DataTable();
            using (var command = new SQLiteCommand("SELECT condition FROM event_conditions WHERE event_id = @id ORDER BY id", template.BackingDb.Connection))
            using (var adapter = new SQLiteDataAdapter(command))
            {
                command.Parameters.AddWithValue("@id", template.Id);
                adapter.Fill(table);
            }

            var manager = Singleton<DataManager>.Instance.DataTemplates.EventTemplateManager;
            foreach (DataRow row in table.Rows)
            {
                conditions.Add(manager.GetCondition((ConditionTemplate.Flags)row.GetEnum(typeof(ConditionTemplate.Flags), "condition")));
            }

            return conditions;
        }
    }
}
