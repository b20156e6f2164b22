// Stand-in for Easy Save 3's ES3Settings: the path of a save file, resolved under Application.persistentDataPath.
using System.IO;
using UnityEngine;

public class ES3Settings
{
    public string path;

    public ES3Settings(string path)
    {
        this.path = path;
    }

    // Absolute paths are kept as they are; relative ones resolve under the persistent data path at each use.
    public string FullPath
    {
        get { return Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path); }
    }
}
