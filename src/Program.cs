using System;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new MainForm());
    }
}

/// <summary>
/// The program's settings, held in MainForm.AppSettings. Nothing reads or writes a setting yet.
/// </summary>
internal class SettingsData
{
}

/// <summary>
/// The search dialog's settings, held in SearchForm's searchSettings field. Nothing uses one yet.
/// </summary>
internal class SearchSettings
{
}

/// <summary>
/// The panel in MainForm's item list that holds the item controls' flow layout.
/// </summary>
public class ListPanel : Panel
{
}
