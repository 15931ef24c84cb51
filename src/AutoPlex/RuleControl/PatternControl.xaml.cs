/*
 * Edits a PatternRule and manages named pattern files with the .pat extension in a Pattern folder
 * beside the running executable. The rule's elements appear in the text box as comma-joined
 * "pattern/target" pairs. The combo box lists the saved files by name without extension. Choosing
 * a name loads that file's raw text into the box. Save validates the text into the rule and writes
 * one pair per line, and Delete removes the file. Folder and listing helpers swallow exceptions
 * and return null, so a folder that is missing or unreadable just leaves the list empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace AutoPlex.RuleControl
{
    internal partial class PatternControl : UserControl
    {
        #region Properties

        private Config.Rule.PatternRule _rule = new();
        public Config.Rule.PatternRule Rule
        {
            get => _rule;
            set
            {
                _rule = value;

                // Elements (A,1) and (B,2) show as "A/1,B/2"; null elements give an empty box.
                PatternTextBox.Text = _rule.Elements == null ? string.Empty : string.Join(",", _rule.Elements.Select(x => $"{x.Pattern}/{x.Target}").ToArray());
                FileComboBox.SelectedItem = _rule.FileName;
            }
        }

        #endregion Properties

        #region Methods

        public bool ValidateData(bool no_warn)
        {
            // On success the name is taken from the combo box's typed Text rather than its
            // selection, so a newly typed name is kept in the rule.
            if (_rule.SetElements(PatternTextBox.Text, out int errLine))
            {
                _rule.FileName = FileComboBox.Text;
                return true;
            }
            if (!no_warn)
            {
                if (errLine >= 0)
                {
                    // errLine is used as a text box line index, and the whole of that line is
                    // selected.
                    PatternTextBox.Select(PatternTextBox.GetCharacterIndexFromLineIndex(errLine), PatternTextBox.GetLineLength(errLine));
                }
                else
                {
                    PatternTextBox.SelectAll();
                }
                PatternTextBox.Focus();
            }
            return false;
        }

        #endregion Methods

        #region Constructors

        public PatternControl()
        {
            InitializeComponent();
            // Creates the Pattern folder if needed and then lists its files, so the list reflects
            // the disk from the start.
            _InitializeFileComboBox();
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// The name is checked first and the pattern is validated with warnings. A write error
        /// rebuilds the list from disk and is shown in a message box.
        /// </summary>
        public async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (FileComboBox.Text == string.Empty)
            {
                FileComboBox.Focus();
                return;
            }
            // Even when validation succeeds, a rule with null elements writes nothing.
            if (!ValidateData(false) || _rule.Elements == null)
            {
                return;
            }

            var path = GetFilePath(FileComboBox.Text);
            if (path == null)
            {
                return;
            }

            try
            {
                if (!File.Exists(path))
                {
                    // A new name is added to the list before writing, so it appears at once; the
                    // catch below rebuilds the list if the write fails.
                    _ = FileComboBox.Items.Add(FileComboBox.Text);
                }

                using StreamWriter outputFile = new(path);
                // Each element goes on its own line, unlike the comma-joined form the Rule setter
                // puts in the box.
                foreach (var item in _rule.Elements)
                {
                    // The writer is disposed only after every line is awaited, when the try block
                    // ends.
                    await outputFile.WriteLineAsync($"{item.Pattern}/{item.Target}");
                }
            }
            catch (Exception ex)
            {
                // The list is rebuilt from disk, so a name whose file was not written is dropped.
                _InitializeFileComboBox();
                MessageBox.Show(ex.Message, Localization.Translate("Save"));
            }

        }

        /// <summary>
        /// A failed delete is ignored, but the list is rebuilt from disk either way. The name and
        /// the text are cleared afterwards.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (FileComboBox.Text == string.Empty)
            {
                FileComboBox.Focus();
                return;
            }

            var path = GetFilePath(FileComboBox.Text);
            if (path != null && File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch { }
            }
            _InitializeFileComboBox();
            PatternTextBox.Text = "";
            FileComboBox.Text = "";
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            PatternTextBox.Text = "";
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Clearing first means a null listing leaves the list empty rather than keeping old names.
        /// </summary>
        private void _InitializeFileComboBox()
        {
            TryCreateDir();

            FileComboBox.Items.Clear();
            var files = PatternFileNames;
            if (files == null)
            {
                return;
            }
            foreach (var file in files)
            {
                _ = FileComboBox.Items.Add(file);
            }
        }

        public void EnableEdit(bool enable = true)
        {
            IsEnabled = enable;
        }

        public void LoadLanguageResource()
        {
            SaveButton.Content = Localization.Translate("Save");
            DeleteButton.Content = Localization.Translate("Delete");
            ResetButton.Content = Localization.Translate("Clear");

            MaterialDesignThemes.Wpf.HintAssist.SetHint(FileComboBox, Localization.Translate("File Name"));
            MaterialDesignThemes.Wpf.HintAssist.SetHint(PatternTextBox, Localization.Translate("Positions"));
        }

        #endregion Methods

        #region File

        /// <summary>
        /// Resolves to the executable's directory plus "\Pattern\" with a trailing separator. It is
        /// null when the process path or its directory is unavailable, or when any exception is
        /// thrown.
        /// </summary>
        private static string? DirPath
        {
            get
            {
                try
                {
                    var processPath = Environment.ProcessPath;
                    if (processPath == null)
                    {
                        return null;
                    }

                    var programDirPath = System.IO.Path.GetDirectoryName(processPath);
                    if (programDirPath == null)
                    {
                        return null;
                    }

                    return programDirPath + "\\Pattern\\";
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Only top-level .pat files are listed, without their extension, so
        /// "...\Pattern\trend.pat" gives "trend". The result is null if the folder cannot be
        /// resolved or read.
        /// </summary>
        public static string[]? PatternFileNames
        {
            get
            {
                try
                {
                    var dirPath = DirPath;
                    if (dirPath == null)
                    {
                        return null;
                    }

                    var files = Directory.GetFiles(dirPath, "*.pat", System.IO.SearchOption.TopDirectoryOnly);
                    var fileNames = new string[files.Length];
                    for (int i = 0; i < files.Length; i++)
                    {
                        fileNames[i] = System.IO.Path.GetFileNameWithoutExtension(files[i]);
                    }
                    return fileNames;
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Errors are ignored; callers then simply find no files.
        /// </summary>
        private static void TryCreateDir()
        {
            try
            {
                var dir = DirPath;
                if (dir == null)
                {
                    return;
                }

                _ = Directory.CreateDirectory(dir);
            }
            catch { }
        }

        /// <summary>
        /// When DirPath is null this yields only the bare file name plus ".pat", which is a path
        /// relative to the current directory.
        /// </summary>
        private static string? GetFilePath(string fileName) => System.IO.Path.Combine(DirPath ?? "", fileName + ".pat");

        /// <summary>
        /// An empty or null selection, as after the list is cleared, leaves the text box untouched.
        /// A missing or unreadable file clears it.
        /// </summary>
        private async void FileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var fileName = (string?)FileComboBox.SelectedItem;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            var path = GetFilePath(fileName);
            if (path == null || !File.Exists(path))
            {
                PatternTextBox.Text = "";
                return;
            }
            try
            {
                // The file's text goes into the box verbatim, including its line breaks.
                PatternTextBox.Text = await File.ReadAllTextAsync(path);
            }
            catch
            {
                PatternTextBox.Text = "";
            }
        }

        #endregion File
    }
}
