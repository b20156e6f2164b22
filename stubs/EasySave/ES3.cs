// Stand-in for Easy Save 3's static ES3 class: checking for and deleting save files, saving/loading images as PNG files.
using System.IO;
using UnityEngine;

public static class ES3
{
    public static void DeleteFile(string filePath)
    {
        DeleteFile(new ES3Settings(filePath));
    }

    public static void DeleteFile(ES3Settings settings)
    {
        var fullPath = settings.FullPath;
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
    }

    public static bool FileExists(string filePath)
    {
        return File.Exists(new ES3Settings(filePath).FullPath);
    }

    public static void SaveImage(Texture2D texture, string imagePath)
    {
        var fullPath = new ES3Settings(imagePath).FullPath;
        var directory = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // Always PNG here, whatever the extension; Easy Save 3 chooses PNG or JPG from the path's
        // extension.
        File.WriteAllBytes(fullPath, texture.EncodeToPNG());
    }

    public static Texture2D LoadImage(string imagePath)
    {
        var bytes = File.ReadAllBytes(new ES3Settings(imagePath).FullPath);
        var texture = new Texture2D(1, 1);
        texture.LoadImage(bytes);
        return texture;
    }
}
