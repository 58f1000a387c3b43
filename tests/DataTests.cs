/*
 * Builds a small SQLite database in a temporary file and opens its bytes through Database, then
 * checks the typed row readers, a view, and a save-and-reopen round trip. A second test checks
 * BoxSpatial's adjacency, overlap and containment rules on boxes placed by hand.
 */
using System.Data.SQLite;
using System.IO;
using Assets.Scripts.Managers.Data;
using Dalrolin.Data;
using Xunit;

public class DataTests
{
    public enum Skill { Cook, Medic, Guard }

    private static byte[] MakeDatabaseFile()
    {
        // Pooling is off so no pooled connection keeps the file open when its bytes are read and
        // the file is deleted; the finally block removes the file even if the SQL fails.
        var path = Path.GetTempFileName();
        try
        {
            using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // Ann's Skill is stored as the name 'medic' and Bob's as the number '2', and
                    // Ann's Note is NULL, so the readers meet each of those cases.
                    command.CommandText =
                        "CREATE TABLE People (Id INTEGER, Name TEXT, Skill TEXT, Chance INTEGER, Armed INTEGER, Note TEXT);" +
                        "INSERT INTO People VALUES (1, 'Ann', 'medic', 25, 1, NULL), (2, 'Bob', '2', 80, 0, 'tall');" +
                        "CREATE VIEW Armed AS SELECT * FROM People WHERE Armed = 1;";
                    command.ExecuteNonQuery();
                }
            }
            return File.ReadAllBytes(path);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void DatabaseReadsRowsAndViewsAndSavesThemBack()
    {
        using (var database = Database.Open(new MemoryStream(MakeDatabaseFile()), "test.db"))
        {
            var people = Utilities.PullData(database.Connection, "People");
            Assert.Equal(2, people.Rows.Count);
            var ann = people.Rows[0];
            Assert.Equal(1, ann.GetInt32("Id"));
            Assert.Equal("Ann", ann.GetString("Name"));
            // The lower-case name 'medic' maps to Skill.Medic, and '2' maps to the third member,
            // Guard.
            Assert.Equal(Skill.Medic, (Skill)ann.GetEnum(typeof(Skill), "Skill"));
            Assert.Equal(Skill.Guard, (Skill)people.Rows[1].GetEnum(typeof(Skill), "Skill"));
            // The stored Chance of 25 is read as a percent: 25 / 100 = 0.25.
            Assert.Equal(0.25f, ann.GetAsPercent("Chance"));
            Assert.True(ann.GetBool("Armed"));
            // Ann's Note is NULL, so the given default is returned and TryGetString reports
            // failure.
            Assert.Equal("none", ann.GetString("Note", "none"));
            Assert.False(ann.TryGetString("Note", out _));

            var armed = Utilities.PullData(database.Connection, "Armed");
            // The view keeps only rows with Armed = 1, which is Ann alone.
            Assert.Single(armed.Rows);

            var saved = new MemoryStream();
            database.Save(saved, false);
            // The stream is rewound after saving so that Open reads it from the start.
            saved.Position = 0;
            using (var copy = Database.Open(saved, "copy.db"))
                Assert.Equal("Bob", Utilities.PullData(copy.Connection, "People").Rows[1].GetString("Name"));
        }
    }

    [Fact]
    public void BoxSpatialTellsOverlapContainmentAndSharedEdges()
    {
        // room covers X 0 to 4 and Y 0 to 2. north starts at Y 2, on room's far Y edge, and corner
        // meets room only at the point (4, 2).
        var room = new BoxSpatial { X = 0, Y = 0, Width = 4, Length = 2 };
        var north = new BoxSpatial { X = 1, Y = 2, Width = 2, Length = 3 };
        var corner = new BoxSpatial { X = 4, Y = 2, Width = 1, Length = 1 };
        var inner = new BoxSpatial { X = 1, Y = 0, Width = 2, Length = 1 };

        Assert.Equal(BoxSpatial.Adjacencies.IS_NORTH_OF, north.GetAdjacency(room));
        Assert.Equal(BoxSpatial.Adjacencies.IS_SOUTH_OF, BoxSpatial.GetAdjacency(room, north));
        // Touching only at a corner is not adjacency, and boxes that share just an edge do not
        // intersect.
        Assert.False(corner.AdjacentTo(room));
        Assert.False(north.IntersectsWith(room));
        Assert.True(inner.IntersectsWith(room));
        Assert.True(inner.Inside(room));
        Assert.False(room.Inside(inner));
        Assert.True(room.PointInside(0, 0));
        // (4, 1) lies on room's far X edge, which counts as outside, while the near corner (0, 0)
        // counts as inside.
        Assert.False(room.PointInside(4, 1));

        // A box growing along X: its north flank counts only when covered along the whole width.
        var wideNorth = new BoxSpatial { X = 0, Y = 2, Width = 4, Length = 1 };
        var east = new BoxSpatial { X = 4, Y = 0, Width = 1, Length = 1 };
        // north spans only X 1 to 3, so only one side counts; swapping in wideNorth, which spans X
        // 0 to 4, raises the count to 2.
        Assert.Equal(1, BoxSpatial.EnclosedSides(room, new[] { room, north, east }, true));
        Assert.Equal(2, BoxSpatial.EnclosedSides(room, new[] { room, wideNorth, east }, true));
    }
}
