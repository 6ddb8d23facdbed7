/*
 * Buffers text lines in memory and stores them as an XML-serialized string array in the
 * "Explodimals" storage container. In trial mode every method returns at once. WriteLine only
 * appends to the buffer, and Close writes the buffer out, replacing any existing file, but only if
 * WriteLine was called. The first ReadLine or ReadToEnd loads the whole file into the buffer and
 * sets the write flag negative, so later reads don't reload. Loading and saving happen only while
 * Game1.device is connected; otherwise the buffer stays as it is.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class FileStuff
    {
        string[] lines;
        int LineIndex;
        string filename;

        /// <summary>
        /// Write state: 0 until something is used, 1 after any WriteLine, and -1 once a load has
        /// been attempted. Close saves only when it is 1.
        /// </summary>
        int write;

        public FileStuff(string name)
        {
            lines = new string[0];
            LineIndex = 0;
            filename = name;

            write = 0;
        }

        public void WriteLine(string s)
        {
            if (Guide.IsTrialMode)
                return;
            if(write == 0)
                write =1;
            lines = ObjectHandler.AddObject(lines, s);
        }

        public string ReadLine()
        {
            if (Guide.IsTrialMode)
                return "";
            // Loads only on the first read (state 0 or 1). OpenFile sets the state to -1, so a
            // read after WriteLine reloads the file over the buffered lines, and Close then skips
            // saving.
            if (write >= 0)
            {
                OpenFile();
            }

            // LineIndex counts the lines handed out. Past the end an empty string comes back; for
            // example, a third call on a two-line buffer returns "".
            LineIndex++;
            if (LineIndex > lines.Length)
                return "";
            return lines[LineIndex - 1];
        }

        public string ReadToEnd()
        {
            if (Guide.IsTrialMode)
                return "";
            if (write >= 0)
            {
                OpenFile();
            }

            string s = "";
            // Joins the unread lines with no separator between them. LineIndex is not advanced.
            for (int i = LineIndex; i < lines.Length; i++)
            {
                s += lines[i];
            }
            return s;
        }

        private void OpenFile()
        {
            if (Guide.IsTrialMode)
                return;
            // Set before the connection check, so a read that finds no device still counts as
            // loaded and is not retried.
            write = -1;
            if (Game1.device != null && Game1.device.IsConnected)
            {
                IAsyncResult result = Game1.device.BeginOpenContainer("Explodimals", null, null);

                // Blocks the caller until the container opens, which makes the load synchronous.
                result.AsyncWaitHandle.WaitOne();

                StorageContainer container = Game1.device.EndOpenContainer(result);

                result.AsyncWaitHandle.Close();

                Stream stream = container.OpenFile(filename, FileMode.Open);

                XmlSerializer serializer = new XmlSerializer(typeof(string[]));
                lines = (string[])serializer.Deserialize(stream);


                stream.Close();
                container.Dispose();
            }
        }

        public void Close()
        {
            if (Guide.IsTrialMode)
                return;
            if (write == 1)
            {
                if (Game1.device != null && Game1.device.IsConnected)
                {
                    IAsyncResult result = Game1.device.BeginOpenContainer("Explodimals", null, null);

                    result.AsyncWaitHandle.WaitOne();

                    StorageContainer container = Game1.device.EndOpenContainer(result);

                    result.AsyncWaitHandle.Close();

                    // Removes the old file so that CreateFile writes the new array in its place.
                    if (container.FileExists(filename))
                        container.DeleteFile(filename);

                    Stream stream = container.CreateFile(filename);

                    XmlSerializer serializer = new XmlSerializer(typeof(string[]));
                    serializer.Serialize(stream, lines);


                    stream.Close();
                    container.Dispose();
                }
            }
        }
    }
}
