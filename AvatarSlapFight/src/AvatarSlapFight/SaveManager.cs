/*
 * Keeps the game's persistent state in isolated storage: a settings file with camera options, a
 * saves list that indexes the user's scene files with their edit times and per-level best scores,
 * and the scene files themselves. InitLoad must run first; it creates the shared static lists,
 * fills in defaults and then overlays whatever the two index files hold. The three per-save lists
 * are parallel and kept newest first by NewFile and UpdateFile. Every change to them or to a best
 * score is written straight back through SaveFileList. Scene contents are read and written by the
 * scene object itself over a binary stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;

namespace AvatarSlapFight
{
    public static class SaveManager
    {
        /// <summary>
        /// Counter bumped by NewFile and persisted in the saves list; DeleteFile does not lower it,
        /// so it can exceed the number of listed saves.
        /// </summary>
        private static int m_totalSaveIndexes;
        /// <summary>
        /// Parallel with m_fileNames and m_icons: entry i of each list describes the same save,
        /// newest first.
        /// </summary>
        private static List<DateTime> m_editDates;
        private static List<String> m_fileNames;
        private static List<Texture2D> m_icons;
        /// <summary>
        /// Best score per level, indexed by level number; InitLoad sizes it to 100 zeros, so level
        /// indexes must lie in 0..99.
        /// </summary>
        private static List<int> m_scores;

        private static bool m_InvertYAxis;
        private static float m_sensitivity;

        private const String SettingsFile = "AvatarBuildSettings";
        private const String SavesList = "AvatarBuildSaveFiles";
        
        public static void InitLoad()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            // Everything is reset here, so calling InitLoad again discards in-memory changes that
            // were not saved and reloads from storage.
            m_totalSaveIndexes = 0;
            m_editDates = new List<DateTime>();
            m_fileNames = new List<String>();
            m_icons = new List<Texture2D>();
            m_scores = new List<int>();
            for (int i = 0; i < 100; ++i)
            {
                m_scores.Add(0);
            }
            // Defaults that stay in effect when no settings file exists.
            m_InvertYAxis = true;
            m_sensitivity = 0.5f;
            
            BinaryReader reader = null;
            if (isoStore.FileExists(SettingsFile))
            {
                reader = new BinaryReader(isoStore.OpenFile(SettingsFile, FileMode.Open, FileAccess.Read));
                LoadSettings(reader);
                reader.Close();
            }

            // A missing file is skipped, leaving an empty save list and all-zero scores.
            if (isoStore.FileExists(SavesList))
            {
                reader = new BinaryReader(isoStore.OpenFile(SavesList, FileMode.Open, FileAccess.Read));
                LoadFileList(reader);
                reader.Close();
            }
        }

        public static bool InvertYAxis
        {
            get { return m_InvertYAxis; }
            set { m_InvertYAxis = value; }
        }
        public static float CamSensitivity
        {
            get { return m_sensitivity; }
            set { m_sensitivity = value; }
        }
        public static List<String> FileNameList
        {
            get { return m_fileNames; }
        }
        public static List<Texture2D> IconList
        {
            get { return m_icons; }
        }
        public static List<DateTime> ModifiedTimesList
        {
            get { return m_editDates; }
        }
        public static void SaveScene(String filename, Screens.SceneComponents scene)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            BinaryWriter writer = new BinaryWriter(isoStore.OpenFile(filename, FileMode.OpenOrCreate, FileAccess.Write));
            scene.SaveData(writer);
            writer.Close();
        }
        public static void LoadScene(String filename, Screens.SceneComponents scene)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            // A missing file leaves the scene unchanged instead of throwing.
            if (isoStore.FileExists(filename))
            {
                using (BinaryReader reader = new BinaryReader(isoStore.OpenFile(filename, FileMode.Open, FileAccess.Read)))
                {
                    scene.LoadData(reader);
                }
            }
        }

        /// <summary>
        /// Reads the layout SaveFileList writes: version, save counter, entry count, then for each
        /// entry the name and six ints for year, month, day, hour, minute and second. Scores follow
        /// only when the version is above 0, as sparse (level, score) pairs.
        /// </summary>
        private static void LoadFileList(BinaryReader reader)
        {
            int saveDataVersion = reader.ReadInt32();
            m_totalSaveIndexes = reader.ReadInt32();
            int numSaves = reader.ReadInt32();
            for (int j = 0; j < numSaves; ++j)
            {
                m_fileNames.Add(reader.ReadString());
                int year = reader.ReadInt32();
                int month = reader.ReadInt32();
                int day = reader.ReadInt32();
                int hour = reader.ReadInt32();
                int minute = reader.ReadInt32();
                int second = reader.ReadInt32();
                DateTime time = new DateTime(year, month, day, hour, minute, second);
                m_editDates.Add(time);
                // Icons are not stored on disk; every loaded entry gets the images/whitesquare
                // texture.
                m_icons.Add(TextureContainer.GetPage("images/whitesquare").DiffuseTex);
            }
            if (saveDataVersion > 0)
            {
                int storedScores = reader.ReadInt32();
                for (int j = 0; j < storedScores; ++j)
                {
                    int index = reader.ReadInt32();
                    m_scores[index] = reader.ReadInt32();
                }
            }
        }
        public static void SaveFileList()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            BinaryWriter writer = new BinaryWriter(isoStore.OpenFile(SavesList, FileMode.OpenOrCreate, FileAccess.Write));

            // Version 1 tells LoadFileList that a score block follows the entries.
            writer.Write(1);//Version
            writer.Write(m_totalSaveIndexes);
            writer.Write(m_fileNames.Count);
            for (int i = 0; i < m_fileNames.Count; ++i)
            {
                writer.Write(m_fileNames[i]);
                // Dates are stored to the second, so sub-second parts are lost on reload.
                writer.Write(m_editDates[i].Year);
                writer.Write(m_editDates[i].Month);
                writer.Write(m_editDates[i].Day);
                writer.Write(m_editDates[i].Hour);
                writer.Write(m_editDates[i].Minute);
                writer.Write(m_editDates[i].Second);
            }

            // Only nonzero scores are written. For example, if only level 3 has a score of 50, the
            // block is a count of 1 followed by 3 and 50; on reload the other levels keep the
            // zeros set by InitLoad.
            List<int> storedCompletions = new List<int>();
            for (int i = 0; i < m_scores.Count; ++i)
            {
                if (m_scores[i] > 0)
                {
                    storedCompletions.Add(i);
                }
            }

            writer.Write(storedCompletions.Count);
            for (int i = 0; i < storedCompletions.Count; ++i)
            {
                writer.Write(storedCompletions[i]);
                writer.Write(m_scores[storedCompletions[i]]);
            }

            writer.Close();
        }

        public static void UpdateScore(int level, int score)
        {
            // Keeps the best score only; an equal or lower score changes nothing and skips the
            // disk write.
            if (m_scores[level] < score)
            {
                m_scores[level] = score;
                SaveFileList();
            }
        }
        public static List<int> Scores
        {
            get { return m_scores; }
        }

        /// <summary>
        /// Moves an existing save to the front with the current time and persists the list; the
        /// name must already be listed.
        /// </summary>
        public static void UpdateFile(String filename)
        {
            int index = m_fileNames.IndexOf(filename);
            m_fileNames.RemoveAt(index);
            m_icons.RemoveAt(index);
            m_editDates.RemoveAt(index);

            m_fileNames.Insert(0, filename);
            m_editDates.Insert(0, DateTime.Now);
            m_icons.Insert(0, TextureContainer.GetPage("images/whitesquare").DiffuseTex);
            SaveFileList();
        }
        /// <summary>
        /// The list is rewritten before the scene file itself is deleted from storage.
        /// </summary>
        public static void DeleteFile(String filename)
        {
            int index = m_fileNames.IndexOf(filename);
            m_fileNames.RemoveAt(index);
            m_icons.RemoveAt(index);
            m_editDates.RemoveAt(index);

            SaveFileList();

            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            isoStore.DeleteFile(filename);
        }

        /// <summary>
        /// Returns the creation counter, not the current length of the save list.
        /// </summary>
        public static int NumSaves
        {
            get { return m_totalSaveIndexes; }
        }
        public static void NewFile(String filename)
        {
            m_fileNames.Insert(0, filename);
            m_editDates.Insert(0, DateTime.Now);
            m_icons.Insert(0, TextureContainer.GetPage("images/whitesquare").DiffuseTex);

			// Incremented on every new file and never decremented in this class.
			m_totalSaveIndexes++;
            SaveFileList();
        }

        /// <summary>
        /// The version int is read but not checked; the fields follow in the order SaveSettings
        /// writes them.
        /// </summary>
        static void LoadSettings(BinaryReader reader)
        {
            int settingsVersion = reader.ReadInt32();
            m_InvertYAxis = reader.ReadBoolean();
            m_sensitivity = reader.ReadSingle();
        }
        public static void SaveSettings()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            BinaryWriter writer = new BinaryWriter(isoStore.OpenFile(SettingsFile, FileMode.OpenOrCreate, FileAccess.Write));
            // Layout: version 0, then the invert flag, then sensitivity as a float.
            writer.Write(0);
            writer.Write(m_InvertYAxis);
            writer.Write(m_sensitivity);
            writer.Close();
        }
    }
}
