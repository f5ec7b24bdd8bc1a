/*
 * A club record with name, abbreviation and country, tied to a competition by reference. Save adds
 * it to the database's club list once. Runners filters the runner list by reference, so a copy
 * with equal fields does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Orienteering.Data
{
    public class Club
    {
        public Club()
        {
        }

        public Club(string name, string abbreviation, string country)
        {
            Name = name;
            Abbreviation = abbreviation;
            Country = country;
        }

        #region Get/Set

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string Country { get; set; }

        public Competition Competition { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Clubs, this);
        }

        public List<Runner> Runners(DataBase dataBase)
        {
            return dataBase.Runners.Where(runner => runner.Club == this).ToList();
        }
    }
}
