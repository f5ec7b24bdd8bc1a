/*
 * In-memory tables for every record type, shared by all the record classes. Those classes join
 * themselves to these lists and query them. Join adds a record without repeats, and Find returns
 * the first match.
 */
using System;
using System.Collections.Generic;
using Orienteering.Standard;

namespace Orienteering.Data
{
    // The records of one open competition, kept in memory.
    public class DataBase
    {
        internal List<Competition> Competitions = new List<Competition>();
        internal List<Stage> Stages = new List<Stage>();
        internal List<Club> Clubs = new List<Club>();
        internal List<Runner> Runners = new List<Runner>();
        internal List<Result> Results = new List<Result>();
        internal List<Category> Categories = new List<Category>();
        internal List<Course> Courses = new List<Course>();
        internal List<Object> Objects = new List<Object>();

        /// <summary>
        /// Empties every table; record objects still held elsewhere keep their references to each
        /// other.
        /// </summary>
        public void Close()
        {
            Competitions.Clear();
            Stages.Clear();
            Clubs.Clear();
            Runners.Clear();
            Results.Clear();
            Categories.Clear();
            Courses.Clear();
            Objects.Clear();
        }

        internal static void Join<T>(List<T> records, T record)
        {
            // Contains uses Equals, which is reference equality for the record classes shown, so
            // saving the same instance twice adds it once.
            if (!records.Contains(record))
                records.Add(record);
        }

        internal static T Find<T>(IEnumerable<T> records, Func<T, bool> match)
        {
            foreach (T record in records)
            {
                if (match(record))
                    return record;
            }
            // Empty input and no match both end here.
            throw new DoesntExist();
        }
    }
}
