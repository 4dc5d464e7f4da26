using System;
using System.IO;
using System.Drawing;

namespace SystemCore
{
    /// <summary>
    /// Load methods never throw; on a missing file or a load error they return the given default,
    /// which may be null.
    /// </summary>
    public static class CDrawing
    {
        /// Load icon
        /// defaultIcon: if default is null, if loaded failed use default parameter
        public static Icon LoadIcon(string fileName, Icon defaultIcon = null)
        {
            fileName = CFile.GetFullPath(fileName);
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return defaultIcon;

            try
            {
                // The Icon keeps its own handle; callers release it through DisposeIcon unless it
                // is the default they passed in.
                Icon icon = new Icon(fileName);
                if (icon != null)
                    return icon;
            }
            catch (Exception ex)
            {
                CLog.Error("Load icon failed：{0}.", ex, fileName);
            }

            return defaultIcon;
        }

        /// Dispose icon
        public static void DisposeIcon(Icon icon)
        {
            if (icon != null)
            {
                try
                {
                    icon.Dispose();
                }
                catch (Exception ex)
                {
                    CLog.Error("Dispose icon failed.", ex);
                }
            }
        }

        /// Load image
        /// defaultImage: if default is null, if loaded failed use default parameter
        /// setTag: loaded image Tag is set to itself so DisposeImage() can dispose it, defaultImage Tag is cleared
        public static Image LoadImage(string fileName, Image defaultImage = null, bool setTag = true)
        {
            fileName = CFile.GetFullPath(fileName);
            // Clearing the default's Tag keeps DisposeImage from disposing a shared fallback image
            // when the load falls back to it.
            if (setTag && defaultImage != null)
                defaultImage.Tag = null;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return defaultImage;

            try
            {
                // Image.FromFile keeps the file locked until the image is disposed.
                Image image = Image.FromFile(fileName);
                if (image != null)
                {
                    if (setTag)
                        image.Tag = image;
                    return image;
                }
            }
            catch (Exception ex)
            {
                CLog.Error("Load image failed：{0}.", ex, fileName);
            }

            return defaultImage;
        }

        /// Dispose image
        /// checkTag: only an image whose Tag is itself (loaded with setTag = true) can be disposed
        public static void DisposeImage(Image image, bool checkTag = true)
        {
            if (image != null)
            {
                // With checkTag false, any image is disposed, including defaults that are shared
                // elsewhere.
                if (!checkTag || image.Tag == image)
                {
                    try
                    {
                        image.Dispose();
                    }
                    catch (Exception ex)
                    {
                        CLog.Error("Dispose image failed.", ex);
                    }
                }
            }
        }
    }
}
