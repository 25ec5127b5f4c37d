/*
 * Keeps up to ten name-and-score entries ordered highest first. The list starts with ten default
 * entries and is trimmed back after each insertion.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Neon_Paddles
{
    public class HighScores : IEnumerable<HighScores.HighScore>
    {
        public const int capacity = 10;

        public int Count { get { return scores.Count; } }

        /// <summary>
        /// An index outside 0 to 9 is clamped to that range rather than rejected.
        /// </summary>
        public HighScore this[int index]
        {
            get
            {
                if(index < 0)
                    index = 0;
                else if(index > capacity - 1)
                    index = capacity - 1;
                return scores[index];
            }
        }

        public class HighScore : IComparable
        {
            public string Name { get; private set; }
            public uint Score { get; private set; }

            internal HighScore(string name, uint score)
            {
                Name = name;
                Score = score;
            }

            int IComparable.CompareTo(object o)
            {
                // The comparison is negated, so the list sorts highest first. Equal scores of two
                // entries compare as less, so a new score lands ahead of existing scores of the
                // same value.
                int result = -Score.CompareTo(((HighScore)o).Score);
                // An entry compared with itself gives 0.
                return (result != 0 || o == this) ? result : -1;
            }
        }

        private List<HighScore> scores = new List<HighScore>();

        public HighScores()
        {
            // Seeds the scores 15000, 30000 and so on up to 150000; after sorting, 150000 comes
            // first.
            for (int i = 0; i < capacity; i++)
                scores.Add(new HighScore("Neon Paddles", (uint)((i + 1) * 15000)));

            scores.Sort();
        }

        /// <summary>
        /// Inserts the entry, re-sorts, and cuts the list back to capacity. Returns the new entry's
        /// index, or -1 if it fell off; against the seeds, a score of 10000 lands at index 10 and
        /// is removed.
        /// </summary>
        public int Add(string name, uint score)
        {
            HighScore newScore = new HighScore(name, score);

            scores.Add(newScore);

            scores.Sort();

            // With fewer entries than capacity, as after Clear, the count passed is negative and
            // RemoveRange throws; the empty catch then leaves the list as it is.
            try
            {
                scores.RemoveRange(capacity, scores.Count - capacity);
            }
            catch (Exception)
            {
            }

            return scores.IndexOf(newScore);
        }

        /// <summary>
        /// Both the name and the score must match exactly.
        /// </summary>
        public bool Contains(string name, uint score)
        {
            foreach (var highscore in scores)
                if (highscore.Name == name && highscore.Score == score)
                    return true;
            return false;
        }

        public void Clear()
        {
            scores.Clear();
        }

        public IEnumerator<HighScore> GetEnumerator()
        {
            return scores.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return scores.GetEnumerator();
        }
    }
}
