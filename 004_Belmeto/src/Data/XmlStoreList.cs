/*
 * List that saves and loads its items as an XML file; TList names the concrete subclass the
 * serializer works with, so the file's root matches that type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Belmeto.Data
{
    public class XmlStoreList<T> : List<T> where T : class
    {
        public void Load<TList>(string fileName) where TList : XmlStoreList<T>
        {
            Load<TList>(fileName, false);
        }

        public void Load<TList>(string fileName, bool merge) where TList : XmlStoreList<T>
        {
            // A missing file leaves the list unchanged; otherwise merge true appends the loaded
            // items and false replaces the current ones.
            if (File.Exists(fileName))
            {
                XmlSerializer xs = new XmlSerializer(typeof (TList));
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    TList list = xs.Deserialize(fs) as TList;
                    if (list == null)
                    {
                        // Thrown when the file deserializes to something other than TList.
                        throw new Exception(string.Format("Deserialize {0} is failed!", fileName));
                    }
                    if (!merge)
                    {
                        Clear();
                    }
                    AddRange(list);
                }
            }
        }

        public void Save<TList>(string fileName) where TList : XmlStoreList<T>
        {
            XmlSerializer xs = new XmlSerializer(typeof (TList));
            // FileMode.Create overwrites an existing file.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                xs.Serialize(fs, this);
            }
        }
    }
}
