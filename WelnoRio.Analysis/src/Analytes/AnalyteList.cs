using WelnoRio.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoRio.Analysis.Analytes
{
  public class AnalyteList
  {
    public AnalyteListCollection Items = new AnalyteListCollection();

    readonly string[] AnalyteExtensions = { ".xml", ".analyte" };
    public AnalyteList(string strPath, string spectrometerTypeName = null)
    {
      LoadAnalyteList(strPath, spectrometerTypeName);
    }

    public AnalyteList() { }

    /// <summary>
    /// Attempts to load an analyte. Returns null if it fails, or if the analyte is not
    /// allowable for the spectrometerTypeName.
    /// </summary>
    /// <param name="strFileName"></param>
    /// <param name="spectrometerTypeName"></param>
    /// <returns></returns>
    public Analyte LoadAnalyte(string strFileName, string spectrometerTypeName)
    {
      Analyte an;
      try
      {
        an = Analyte.Load(strFileName);
      }
      catch (InvalidDataException)
      {
        an = null;
      }

      if (an != null)
      {
        // An empty or missing AllowedInstruments list, or no type name, accepts the analyte on
        // every spectrometer.
        if (an.AllowedInstruments?.Count > 0 &&
             !string.IsNullOrEmpty(spectrometerTypeName) &&
             !an.AllowedInstruments.Contains(spectrometerTypeName)) an = null;
      }
      return an;
    }

    /// <summary>
    /// Null analytes from failed or disallowed loads are dropped here.
    /// </summary>
    public void AddItem(Analyte an, string f) { 
      if (an != null)
        lock (Items)
          Items.Add(new AnalyteListItem(an, f));
    }

    public int LoadAnalyteList(string strPath, string spectrometerTypeName = null, IProgress<int> progress = null)
    {
      try
      {
        var files = Directory.EnumerateFiles(strPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => AnalyteExtensions.Any(ext => ext == Path.GetExtension(s))).ToList();
        var total = files.Count();
        // Runs LoadAnalyte and AddItem concurrently; AddItem adds to Items under a lock.
        // Progress is computed from Items.Count, which skips rejected files and may not reach 100.
        Parallel.ForEach(files, (f) =>
        {
          var a = LoadAnalyte(f, spectrometerTypeName);
          AddItem(a, f);
          if (progress!= null) progress.Report(100 * Items.Count / total);
        });
      }
      catch (Exception)
      {
        Messages.Error("analyte folder not found");
      }

      Items.SortAlphabetic();
      // An empty folder, or a missing one, gets a saved placeholder analyte, so the list never
      // returns zero.
      CreatePlaceholderAnalyte(strPath);
      return Items.Count();
    }

    /// <summary>
    /// Load the analytes in a folder asynchronously, reporting progress as they are loaded.
    /// </summary>
    /// <param name="strPath"></param>
    /// <returns></returns>
    /// 

    public async Task<int> LoadAnalyteListAsync(string strPath, string LastLoaded, string spectrometerTypeName = null, IProgress<int> progress = null)
    {
      try
      {
        var paths = await Task.Run(() => Directory.EnumerateFiles(strPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => AnalyteExtensions.Any(ext => ext == Path.GetExtension(s))).ToList());
        var total = paths.Count();
        // Each file is loaded on the thread pool. Assigning LastLoaded changes only the local
        // parameter and is not seen by the caller.
        await Task.WhenAll(paths.Select(async (f) =>
        {
          var a = await Task.Run(() => LoadAnalyte(f, spectrometerTypeName));
          AddItem(a, f);
          if (progress != null) progress.Report(100 * Items.Count() / total);
          if (LastLoaded != null && a != null) LastLoaded = a.Name;
        }));
      }
      catch (Exception)
      {
        Messages.Error("analyte folder not found");
      }
      Items.SortAlphabetic();
      CreatePlaceholderAnalyte(strPath);
      return Items.Count();
    }

    private void CreatePlaceholderAnalyte(string strPath)
    {
      if (Items.Count == 0)
      {
        var strFilename = Path.Combine(strPath, "placeholder.xml");
        var an = new Analyte();
        an.Save(strFilename, false);
        Items.Add(new AnalyteListItem(an, strFilename));
      }
    }
  }
}
