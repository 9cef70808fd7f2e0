/*
 * Caches images by integer id in a shared static table, looking first in memory, then on disk, and
 * finally asking VelsanixOutService to fetch the image. getImage checks the table, then
 * loadImageLocal, which tries the file "/i/<id>.png" and then the bytes saved under "img<id>" in
 * the Avarta folder below VelsanixUtil.CurrentPath. If both fail, getImage requests the image and
 * stores defaultImage as a placeholder, so later calls return the placeholder without asking
 * again. saveImageToDisk later swaps in the decoded bytes and writes them to disk. All state is
 * static and shared by every caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using VelsaNix.Utilities;
using VelsaNix.Properties;
using VelsaNix.Services;

namespace VelsaNix.Controls
{
    class ImageManager
    {
        /// <summary>
        /// Keys are boxed int ids. A present entry may still be the placeholder, so a hit does not
        /// mean the real image has arrived.
        /// </summary>
        public static Hashtable images = new Hashtable();
        public static Control control = null;
        public static Image defaultImage = Resources.status0;

        public ImageManager()
        {
        }

        public static Image getImage(int id)
        {
            // A Hashtable returns null for a missing key, so the cast gives null instead of
            // throwing.
            Image img = (Image)images[id];
            if (img != null)
            {
                return img;
            }
            else
            {
                img = loadImageLocal(id);
                if (img != null)
                {
                    Debug.WriteLine("IMAGE IN LOCAL");
                    images[id] = img;
                }
                else
                {
                    Debug.WriteLine("REQUEST " + id);
                    VelsanixOutService.requestImage(id);
                    // The placeholder entry stops repeated requests for the same id until
                    // saveImageToDisk replaces it.
                    images.Add(id, defaultImage);
                    img = defaultImage;
                }
                return img;
            }
        }

        private static Image loadImageLocal(int id)
        {
            Image res = null;
            try
            {
                // Any failure here, such as a missing file or a bad format, is swallowed so the
                // disk copy is tried next.
                res = new Bitmap("/i/" + id + ".png");
            }
            catch (Exception e)
            {
            }

            if (res != null)
                return res;
            else
            {
                // loadRMS returns null when the file can't be read, so the MemoryStream
                // constructor throws, the catch logs it, and res stays null.
                byte[] data = loadRMS("img" + id);
                try
                {
                    Stream fs = new MemoryStream(data);
                    res = new Bitmap(fs);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
                return res;
            }

        }

        public static void saveImageToDisk(int id, byte[] imageData)
        {
            Debug.WriteLine("GET IMAGE RES");
            try
            {
                try
                {
                    // Hashtable.Remove ignores a missing key. Removing first lets the Add below
                    // succeed when a placeholder is present.
                    images.Remove(id);
                }
                catch (Exception e)
                {
                }

                Stream s = new MemoryStream(imageData);
                // The bytes are decoded before they are saved. If they are invalid, the entry
                // stays removed and nothing is written, so the next getImage goes back to disk or
                // to a new request.
                Image img = new Bitmap(s);
                images.Add(id, img);

                saveRMS("img" + id, imageData);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

        }

        private static void paintAgain(Object sender, PaintEventArgs e)
        {
            ((Control)sender).Refresh();
        }

        public static void saveRMS(string filename, byte[] data)
        {
            try
            {
                string rootpath = VelsanixUtil.CurrentPath;
                string extPath = "Avarta\\";
                // The path is built by plain concatenation, so CurrentPath must already end with a
                // separator.
                System.IO.Directory.CreateDirectory(rootpath + extPath);
                string fullPath = rootpath + extPath + filename;
                // FileMode.Create overwrites any earlier file for this name. Failures are only
                // logged, so the caller can't tell whether the write succeeded.
                using (System.IO.FileStream fs = new System.IO.FileStream(fullPath, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

        }

        public static byte[] loadRMS(string filename)
        {
            byte[] data = null;
            string rootpath = VelsanixUtil.CurrentPath;
            string extPath = "Avarta\\";
            System.IO.Directory.CreateDirectory(rootpath + extPath);
            string fullPath = rootpath + extPath + filename;

            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(fullPath, FileMode.Open))
                {
                    data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or denied access, is reported to the caller
                // as null.
                return null;
            }
            return data;
        }


    }
}
