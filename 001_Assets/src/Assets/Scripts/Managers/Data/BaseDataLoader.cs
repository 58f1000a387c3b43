/*
 * Fills the shared DataManager with phases, word families, a themed word generator, pronoun rows
 * and weighted first and second names, each read from a view of one SQLite connection. LoadAll
 * keeps the connection in a field and then runs the three loaders. Each loader pulls a whole view
 * through Utilities.PullData and adds its rows to DataManager's collections. Several of those
 * additions use Dictionary.Add, so each key may arrive only once per run.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Data;
using Dalrolin.Text;
using Dalrolin.Unity;

namespace Assets.Scripts.Managers.Data
{
    public class BaseDataLoader
    {
        #region Boilerplate

        private DataManager DataManager { get { return Singleton<DataManager>.Instance; } }

        #endregion

        /// <summary>
        /// Set by LoadAll before any loader runs; the loaders read it rather than taking it as a
        /// parameter.
        /// </summary>
        private System.Data.SQLite.SQLiteConnection _con;

        public void LoadAll(System.Data.SQLite.SQLiteConnection con)
        {
            _con = con;

            LoadPhases();
            LoadWordThemes();
            LoadPronounData();
        }

        private void LoadPhases()
        {
            foreach (System.Data.DataRow row in Utilities.PullData(_con, "vwPhases").Rows)
            {
                DataManager.PhaseManager.RegisterPhase(new Phase(row));
            }
        }

        #region Language

        private void LoadWordThemes()
        {
            foreach (System.Data.DataRow row in Utilities.PullData(_con, "vwWordsByThemes").Rows)
            {
                int family = DataRowUtilities.GetInt32(row, "family");
                string word = DataRowUtilities.GetString(row, "word").Trim();
                // A family's set is made on its first row; as it is a HashSet, a word repeated
                // within a family, once trimmed, is kept once.
                if (!DataManager.WordFamilies.ContainsKey(family)) DataManager.WordFamilies.Add(family, new HashSet<string>());
                DataManager.WordFamilies[family].Add(word);
            }
            // The banned list and the generator read families 3 and 1; a view with no row of
            // either family makes the indexer throw.
            TextGeneration.LoadBannedList(DataManager.WordFamilies[3]);
            DataManager.ThemedWordGenerators.Add(1, new TextGeneration.ThemedWords(DataManager.WordFamilies[1].ToList()));
        }

        private void LoadPronounData()
        {
            foreach (System.Data.DataRow row in Utilities.PullData(_con, "vwPronounTable").Rows)
            {
                int gender = DataRowUtilities.GetInt32(row, "gender");
                int pronounType = DataRowUtilities.GetInt32(row, "pronoun_type");
                int perspective = DataRowUtilities.GetInt32(row, "perspective");
                int count = DataRowUtilities.GetInt32(row, "count");
                string pronoun = DataRowUtilities.GetString(row, "pronoun");
                DataManager.TextManager.Pronouns.PronounTable.Rows.Add(gender, pronounType, perspective, count, pronoun);
            }

            // Both gender keys exist before any name row is read, so a row for either gender finds
            // its table; a name listed twice for one gender throws on Add.
            DataManager.FirstNames.Add(GenderDemographic.Flags.MALE, new Dictionary<string, int>());
            DataManager.FirstNames.Add(GenderDemographic.Flags.FEMALE, new Dictionary<string, int>());
            foreach (System.Data.DataRow row in Utilities.PullData(_con, "vwFirstNames").Rows)
            {
                GenderDemographic.Flags gender = (GenderDemographic.Flags) DataRowUtilities.GetEnum(row, typeof (GenderDemographic.Flags), "gender");
                string name = DataRowUtilities.GetString(row, "name");
                int weight = DataRowUtilities.GetInt32(row, "weight");
                DataManager.FirstNames[gender].Add(name, weight);
            }
            foreach (var row in Utilities.PullData(_con, "vwSecondNames").Rows)
            {
                string name = DataRowUtilities.GetString((System.Data.DataRow) row, "name");
                // A second name already kept as a first name of either gender is skipped, so the
                // same word is never in both lists.
                if (!DataManager.FirstNames[GenderDemographic.Flags.MALE].ContainsKey(name) && !DataManager.FirstNames[GenderDemographic.Flags.FEMALE].ContainsKey(name))
                {
                    int weight = DataRowUtilities.GetInt32((System.Data.DataRow) row, "weight");
                    DataManager.SecondNames.Add(name, weight);
                }
            }
        }

        #endregion
    }
}
