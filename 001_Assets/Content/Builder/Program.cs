// Builds one content database: ContentBuilder OUTPUT SCRIPT.sql... runs the scripts in order on a new
// SQLite file and then puts it at OUTPUT (replacing any file there in one move).
using System;
using System.Data.SQLite;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ContentBuilder OUTPUT SCRIPT.sql...");
            return 2;
        }

        string output = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(Path.GetDirectoryName(output));
        string temp = output + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var connection = new SQLiteConnection("Data Source=" + temp + ";Pooling=False"))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    for (int i = 1; i < args.Length; i++)
                    {
                        using (var command = new SQLiteCommand(File.ReadAllText(args[i]), connection, transaction))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            File.Move(temp, output, true);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("ContentBuilder: " + output + ": " + e.Message);
            File.Delete(temp);
            return 1;
        }
        return 0;
    }
}
