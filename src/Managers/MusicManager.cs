/*
 * Keeps a playlist of loaded songs and plays them one after another through MediaPlayer.
 * Initialize must come first, since it stores the ContentManager through which LoadContent loads
 * the font and AddSong loads each song. Update starts the next song when none has started yet or
 * MediaPlayer has stopped, and it counts down the notice timer that ForceNext resets. Draw shows
 * the notice while that timer is positive, in its own Begin/End on ScreenManager.spriteBatch, so
 * it must be called outside any other open batch.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Managers
{
    /// <summary>
    /// Plays the songs in turn, wrapping round, and for a few seconds after each start shows its
    /// title and artist centred on NotifyPosition.
    /// </summary>
    public static class MusicManager
    {
        /// <summary>
        /// How long, in milliseconds, the notice shows after each song starts.
        /// </summary>
        const double NotifyMilliseconds = 4000;

        public static Vector2 NotifyPosition;

        static ContentManager content;
        static SpriteFont font;
        /// <summary>
        /// songs, titles and artists are parallel: AddSong appends to all three, so one index names
        /// a song and its text.
        /// </summary>
        static List<Song> songs = new List<Song>();
        static List<string> titles = new List<string>();
        static List<string> artists = new List<string>();
        /// <summary>
        /// -1 means nothing has started; ForceNext then moves it to 0.
        /// </summary>
        static int currentSong = -1;
        /// <summary>
        /// Counts down past zero without clamping; Draw treats any value at or below 0 as hidden.
        /// </summary>
        static double notifyLeft;

        public static void Initialize(ContentManager contentManager)
        {
            content = contentManager;
            songs.Clear();
            titles.Clear();
            artists.Clear();
            currentSong = -1;
        }

        public static void LoadContent()
        {
            font = content.Load<SpriteFont>("Fonts/UpdateFont");
        }

        public static void AddSong(string asset, string title, string artist)
        {
            songs.Add(content.Load<Song>(asset));
            titles.Add(title);
            artists.Add(artist);
        }

        /// <summary>
        /// Starts the first song, and the next one when a song has ended.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            // Without songs ForceNext would take a modulo by zero.
            if (songs.Count == 0)
                return;
            // A Paused state is not Stopped, so a paused song is not skipped.
            if (currentSong == -1 || MediaPlayer.State == MediaState.Stopped)
                ForceNext();
            notifyLeft -= gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        public static void ForceNext()
        {
            if (songs.Count == 0)
                return;
            // With 3 songs: -1 becomes 0, 0 becomes 1, 2 wraps to 0.
            currentSong = (currentSong + 1) % songs.Count;
            MediaPlayer.Play(songs[currentSong]);
            notifyLeft = NotifyMilliseconds;
        }

        public static void Draw()
        {
            // The -1 check keeps the title and artist lists from being read at an index that does
            // not exist.
            if (notifyLeft <= 0 || currentSong == -1)
                return;
            string notice = titles[currentSong] + " - " + artists[currentSong];
            // Subtracting half the measured size centres the text on NotifyPosition; the later int
            // casts snap it to whole pixels.
            Vector2 pos = NotifyPosition - font.MeasureString(notice) / 2;
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.DrawString(font, notice, new Vector2((int)pos.X, (int)pos.Y), Color.Yellow);
            ScreenManager.spriteBatch.End();
        }
    }
}
