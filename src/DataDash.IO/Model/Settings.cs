/*
 * Holds display and capture settings identified by a Guid. LiteDB's BsonCtor constructor raises
 * quality, frame rate and timeout to minimums. Equality and hashing use only Id.
 */
using System;

using LiteDB;

namespace DataDash.IO.Model
{
    public class Settings
    {
        public Settings()
        {
        }
        
        [BsonCtor]
        public Settings(Guid id, bool isDarkMode, int width, int height, int screenShotQuality, int framesPerSecond, int timeoutSeconds)
        {
            Id = id;
            IsDarkMode = isDarkMode;
            Width = width;
            Height = height;
            // Floors apply only through this constructor, for example a stored quality of 0
            // becomes 10 while 80 stays 80. The setters and the parameterless constructor keep
            // values as given.
            ScreenshotQuality = Math.Max(screenShotQuality, 10);
            FramesPerSecond = Math.Max(framesPerSecond, 1);
            TimeoutSeconds = Math.Max(timeoutSeconds, 5);
        }

        public Guid Id { get; set; }
        
        public bool IsDarkMode { get; set; }
        
        public int Width { get; set; }
        
        public int Height { get; set; }

        public int ScreenshotQuality { get; set; }
        
        public int FramesPerSecond { get; set; }
        
        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Compares Id alone, so two instances with the same Id but different sizes or flags are
        /// equal.
        /// </summary>
        private bool Equals(Settings other)
        {
            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps a subclass instance from equalling a base Settings with
            // the same Id.
            if (obj.GetType() != GetType()) return false;
            return Equals((Settings)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
