using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Swarm
{
    /// <summary>
    /// Keeps the save data on a storage device: SwarmGame.scores (settings, awards, unlocks,
    /// totals, level best scores) and the high-score table, as two XML files in the named storage
    /// container. When added to the game it asks for the device and loads from it; after a lost
    /// device (storageWasLost) it writes the progress the game holds, the table included, to the
    /// new device instead.
    /// </summary>
    public class HighscoreComponent : GameComponent
    {
        /// <summary>The most lines the table keeps.</summary>
        public const int MaxHighscores = 100;

        private const string ScoresFileName = "Scores.xml";
        private const string HighscoresFileName = "Highscores.xml";

        private readonly string containerName;

        /// <summary>The table, kept for the component that replaces this one after a lost device.</summary>
        private static List<Highscore> highscores = new List<Highscore>();

        /// <summary>Set by SwarmGame once it has reported the device as removed.</summary>
        public bool isDisconnected;

        /// <summary>Set when this component replaces one whose device was removed.</summary>
        public bool storageWasLost;

        /// <summary>The selected device, null until the selector answers.</summary>
        public StorageDevice storage_;

        /// <summary>
        /// Creates the component for the storage container named containerName; arg is not used.
        /// The device is chosen when the component is initialized.
        /// </summary>
        public HighscoreComponent(Game game, object arg, string name)
            : base(game)
        {
            containerName = name;
        }

        /// <summary>
        /// Asks for the storage device.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            Guide.BeginShowStorageDeviceSelector(OnDeviceSelected, null);
        }

        private void OnDeviceSelected(IAsyncResult result)
        {
            storage_ = Guide.EndShowStorageDeviceSelector(result);

            if (storageWasLost)
            {
                SaveGame();
            }
            else
            {
                LoadGame();
            }

            SwarmGame.gameLoaded = true;
        }

        /// <summary>
        /// Reads the scores and the table from the device, where they were saved before; without
        /// saved files the game keeps its scores and starts an empty table.
        /// </summary>
        private void LoadGame()
        {
            using (StorageContainer container = storage_.OpenContainer(containerName))
            {
                SwarmGame.StoragePath = container.Path;

                string scoresFile = Path.Combine(container.Path, ScoresFileName);
                if (File.Exists(scoresFile))
                {
                    SwarmGame.scores = (Scores)ReadXml(scoresFile, typeof(Scores));
                }

                string highscoresFile = Path.Combine(container.Path, HighscoresFileName);
                highscores = File.Exists(highscoresFile) ?
                    (List<Highscore>)ReadXml(highscoresFile, typeof(List<Highscore>)) : new List<Highscore>();
            }
        }

        /// <summary>
        /// Writes SwarmGame.scores and the table to the device. Nothing is written while no
        /// device is selected or the device is removed.
        /// </summary>
        public void SaveGame()
        {
            if (storage_ == null || !storage_.IsConnected)
            {
                return;
            }

            using (StorageContainer container = storage_.OpenContainer(containerName))
            {
                SwarmGame.StoragePath = container.Path;
                WriteXml(Path.Combine(container.Path, ScoresFileName), typeof(Scores), SwarmGame.scores);
                WriteXml(Path.Combine(container.Path, HighscoresFileName), typeof(List<Highscore>), highscores);
            }
        }

        /// <summary>
        /// Copies the table, best first, into highscores and returns how many lines it filled.
        /// </summary>
        public int GetHighscores(Highscore[] highscores)
        {
            int count = Math.Min(highscores.Length, HighscoreComponent.highscores.Count);
            for (int i = 0; i < count; i++)
            {
                highscores[i] = HighscoreComponent.highscores[i];
            }
            return count;
        }

        /// <summary>
        /// Puts a score into the table, which stays sorted best first and keeps at most
        /// MaxHighscores lines, and asks the game to save. The line is named text, or the gamer
        /// tag of the player's pad ("You" when nobody is signed in) when text is empty.
        /// </summary>
        public void SetNewScore(PlayerIndex player, long score, string text)
        {
            string name = text;
            if (name.Length == 0)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[player];
                name = gamer != null ? gamer.Gamertag : "You";
            }

            int index = 0;
            while (index < highscores.Count && highscores[index].Score >= score)
            {
                index++;
            }

            if (index < MaxHighscores)
            {
                Highscore line = new Highscore();
                line.Gamer = name;
                line.Score = score;
                highscores.Insert(index, line);

                if (highscores.Count > MaxHighscores)
                {
                    highscores.RemoveAt(highscores.Count - 1);
                }
            }

            SwarmGame.SaveGame = true;
        }

        private static object ReadXml(string fileName, Type type)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        private static void WriteXml(string fileName, Type type, object data)
        {
            using (FileStream stream = File.Create(fileName))
            {
                new XmlSerializer(type).Serialize(stream, data);
            }
        }
    }

    /// <summary>
    /// One line of the high-score table: who scored and how much. (It lives in this file because
    /// a file Highscore.cs would clash with HighScore.cs, the screen, where file names ignore
    /// case.)
    /// </summary>
    [Serializable]
    public class Highscore
    {
        public string Gamer = string.Empty;
        public long Score;
    }
}
