using System;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The pronoun table: one row per gender, pronoun type, perspective and count, filled by the
    /// data loader from the content database. All keys are stored as the enum numbers.
    /// </summary>
    public class Pronouns
    {
        public enum PronounTypes { SUBJECT, OBJECT, POSSESSIVE_ADJECTIVE, POSSESSIVE, REFLEXIVE }
        public enum PronounPerspectives { FIRST_PERSON, SECOND_PERSON, THIRD_PERSON }
        public enum PronounGroups { SINGULAR, PLURAL }

        public readonly DataTable PronounTable = new DataTable("pronouns");

        public Pronouns()
        {
            PronounTable.Columns.Add("gender", typeof(int));
            PronounTable.Columns.Add("pronoun_type", typeof(int));
            PronounTable.Columns.Add("perspective", typeof(int));
            PronounTable.Columns.Add("count", typeof(int));
            PronounTable.Columns.Add("pronoun", typeof(string));
        }

        /// <summary>
        /// Throws when the table has no pronoun for the combination.
        /// </summary>
        public string GetPronoun(GenderDemographic.Flags gender, PronounTypes type, PronounPerspectives perspective, PronounGroups group = PronounGroups.SINGULAR)
        {
            var row = PronounTable.Rows.Cast<DataRow>().FirstOrDefault(r =>
                (int) r["gender"] == (int) gender &&
                (int) r["pronoun_type"] == (int) type &&
                (int) r["perspective"] == (int) perspective &&
                (int) r["count"] == (int) group);
            if (row == null)
                throw new Exception("No pronoun for " + gender + ", " + type + ", " + perspective + ", " + group);
            return (string) row["pronoun"];
        }
    }
}
