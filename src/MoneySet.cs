/*
 * Keeps named money tables as JSON files with the .mny extension in one folder, each a list of
 * rows of ulong amounts. Instances handle cell access and trimming, while the static members track
 * the folder and the list of known names. ReloadNames sets FolderPath, and GetFilePath, Create,
 * Delete, Load and Save all build their paths from it, so ReloadNames should run before the file
 * operations. GetValue returns ulong.MaxValue for any cell that does not exist, and callers such
 * as Progression use that value to detect the end of a row or table.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System;

public class MoneySet
{
    /// <summary>
    /// Rows is the only property that reaches the JSON. MoneyList, RowCount and Name are all
    /// ignored by the serializer.
    /// </summary>
    public List<List<ulong>> Rows
    {
        get;
        set;
    }

    [JsonIgnore]
    public List<List<ulong>> MoneyList
    {
        get
        {
            return Rows;
        }
    }

    [JsonIgnore]
    public int RowCount
    {
        get
        {
            List<List<ulong>> list = Rows;
            if (list != null)
            {
                return list.Count;
            }

            return 0;
        }
    }

    /// <summary>
    /// The name is not stored in the file. Load, Save and Create set it from the name they were
    /// given.
    /// </summary>
    [JsonIgnore]
    public string Name
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns ulong.MaxValue when Rows is null or when the row or column is out of range. A stored
    /// amount can never be confused with that value.
    /// </summary>
    public ulong GetValue(int row, int column)
    {
        if (Rows != null && row >= 0 && row < Rows.Count)
        {
            List<ulong> list = Rows[row];
            if (list != null && column >= 0 && column < list.Count)
            {
                return list[column];
            }
        }

        return ulong.MaxValue;
    }

    /// <summary>
    /// A non-zero value grows the table to fit. Starting empty, SetValue(2, 1, 5) adds three rows
    /// and pads row 2 to [0, 5]. A zero value never grows the table and is dropped if the cell does
    /// not exist.
    /// </summary>
    public void SetValue(int row, int column, ulong value)
    {
        if (Rows == null)
        {
            Rows = new List<List<ulong>>();
        }

        if (value != 0)
        {
            if (row >= Rows.Count)
            {
                for (int i = Rows.Count; i <= row; i++)
                {
                    Rows.Add(new List<ulong>(3));
                }
            }

            List<ulong> list = Rows[row];
            if (column >= list.Count)
            {
                for (int j = list.Count; j <= column; j++)
                {
                    list.Add(0uL);
                }
            }

            list[column] = value;
        }
        else
        {
            if (row >= Rows.Count || column >= Rows[row].Count)
            {
                return;
            }

            Rows[row][column] = value;
            // After a zero is written, only the last row is checked. If every cell in it is zero,
            // that row is removed. Zeroed rows above it stay until RemoveEmptyRows runs.
            if (row == Rows.Count - 1 && Rows[row].FindIndex((ulong x) => x != 0) < 0)
            {
                Rows.RemoveAt(row);
            }
        }
    }

    public void RemoveEmptyRows()
    {
        if (Rows == null)
        {
            return;
        }

        // offset counts the rows kept at the end of the list. A removal keeps offset the same, so
        // the same index then points at the row above. Every all-zero or empty row is removed,
        // including rows in the middle.
        int offset = 0;
        while (offset < Rows.Count)
        {
            int index = Rows.Count - 1 - offset;
            if (Rows[index].FindIndex((ulong x) => x != 0) < 0)
            {
                Rows.RemoveAt(index);
            }
            else
            {
                offset++;
            }
        }
    }

    [JsonIgnore]
    public static List<string> Names = new List<string>();

    [JsonIgnore]
    public static string FolderPath = "";

    /// <summary>
    /// An empty argument selects the relative folder "Money". FolderPath is set before anything can
    /// throw. A missing folder is created and leaves Names empty. Exceptions are swallowed, so
    /// Names can end up only partly filled.
    /// </summary>
    public static void ReloadNames(string folder = "")
    {
        Names.Clear();

        try
        {
            if (folder == string.Empty)
            {
                FolderPath = "Money";
            }
            else
            {
                FolderPath = folder;
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(FolderPath);
            if (directoryInfo.Exists)
            {
                FileInfo[] files = directoryInfo.GetFiles("*.mny");
                for (int i = 0; i < files.Length; i++)
                {
                    Names.Add(Path.GetFileNameWithoutExtension(files[i].Name));
                }
            }
            else
            {
                Directory.CreateDirectory(FolderPath);
            }
        }
        catch (Exception)
        {
        }
    }

    public static string GetFilePath(string name)
    {
        string text = FolderPath;
        // A separator is added only when one is missing. With an empty FolderPath the result is a
        // bare file name, relative to the working directory.
        if (text != string.Empty && !text.EndsWith("\\") && !text.EndsWith("/"))
        {
            text += "\\";
        }

        return text + name + ".mny";
    }

    public static MoneySet Create(string name)
    {
        if (name == null || name == string.Empty)
        {
            return null;
        }

        // The new set is written to disk at once with null Rows. Its name is then appended to
        // Names without a duplicate check.
        MoneySet moneySet = new MoneySet
        {
            Name = name
        };
        Save(moneySet, name);
        Names.Add(name);
        return moneySet;
    }

    public static void Delete(string name)
    {
        Names.Remove(name);
        File.Delete(GetFilePath(name));
    }

    public static MoneySet Load(string name)
    {
        if (!(name == string.Empty))
        {
            string text = GetFilePath(name);
            if (File.Exists(text))
            {
                // The name comes from the argument and not from the JSON. Load returns null when
                // the name is empty or the file is missing.
                MoneySet moneySet = JsonSerializer.Deserialize<MoneySet>(File.ReadAllText(text));
                if (moneySet != null)
                {
                    moneySet.Name = name;
                }

                return moneySet;
            }
        }

        return null;
    }

    public static void Save(MoneySet moneySet, string name = "")
    {
        // An empty name falls back to the set's own name. The set is then renamed to whatever name
        // was used for the file.
        if (name == string.Empty)
        {
            name = moneySet.Name ?? "";
        }

        File.WriteAllText(GetFilePath(name), JsonSerializer.Serialize(moneySet));
        if (moneySet != null)
        {
            moneySet.Name = name;
        }
    }
}
