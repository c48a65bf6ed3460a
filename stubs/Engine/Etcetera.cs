// Stand-in for the Etcetera Android photo picker (EtceteraAndroid, EtceteraAndroidManager): answers with the picture file SignInStandIn.PhotoFile names.
using System;
using System.IO;
using EngineHost;
using UnityEngine;

/// <summary>The picker's results, raised by EtceteraAndroid.</summary>
public static class EtceteraAndroidManager
{
    public static event Action<string, Texture2D> albumChooserSucceededEvent;
    public static event Action albumChooserCancelledEvent;
    public static event Action<string, Texture2D> photoChooserSucceededEvent;
    public static event Action photoChooserCancelledEvent;

    internal static void RaiseAlbum(string path, Texture2D texture)
    {
        if (texture != null)
        {
            if (albumChooserSucceededEvent != null)
            {
                albumChooserSucceededEvent(path, texture);
            }
        }
        else if (albumChooserCancelledEvent != null)
        {
            albumChooserCancelledEvent();
        }
    }

    internal static void RaisePhoto(string path, Texture2D texture)
    {
        if (texture != null)
        {
            if (photoChooserSucceededEvent != null)
            {
                photoChooserSucceededEvent(path, texture);
            }
        }
        else if (photoChooserCancelledEvent != null)
        {
            photoChooserCancelledEvent();
        }
    }
}

/// <summary>
/// The camera and the album both answer at once with SignInStandIn.PhotoFile decoded into a
/// Texture2D (full size; the desired width and height are not applied). No file named means the
/// user cancelled; a file that cannot be read or decoded is printed and also reported as cancelled.
/// </summary>
public static class EtceteraAndroid
{
    public static void promptToTakePhoto(int desiredWidth, int desiredHeight, string name)
    {
        string path;
        Texture2D texture = LoadPicture(out path);
        EtceteraAndroidManager.RaisePhoto(path, texture);
    }

    public static void promptForPictureFromAlbum(int desiredWidth, int desiredHeight, string name)
    {
        string path;
        Texture2D texture = LoadPicture(out path);
        EtceteraAndroidManager.RaiseAlbum(path, texture);
    }

    private static Texture2D LoadPicture(out string path)
    {
        path = SignInStandIn.PhotoFile;
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        path = Path.GetFullPath(path);
        try
        {
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                Engine.Print("Photo picker: cannot decode " + path);
                return null;
            }
            texture.name = Path.GetFileNameWithoutExtension(path);
            return texture;
        }
        catch (IOException e)
        {
            Engine.Print("Photo picker: cannot read " + path + ": " + e.Message);
            return null;
        }
        catch (UnauthorizedAccessException e)
        {
            Engine.Print("Photo picker: cannot read " + path + ": " + e.Message);
            return null;
        }
    }
}
