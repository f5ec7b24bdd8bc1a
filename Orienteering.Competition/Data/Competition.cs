/*
 * A competition does not hold its clubs and stages; each query filters the shared DataBase lists
 * by reference to this instance, keeping list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Orienteering.Data
{
    public class Competition
    {
        public Competition()
        {
        }

        public Competition(string name)
        {
            Name = name;
        }

        #region Get/Set

        public string Name { get; set; }

        #endregion Get/Set

        public void Save(DataBase dataBase)
        {
            DataBase.Join(dataBase.Competitions, this);
        }

        public List<Club> Clubs(DataBase dataBase)
        {
            return dataBase.Clubs.Where(club => club.Competition == this).ToList();
        }

        /// <summary>
        /// Several clubs may share an abbreviation, so this returns a list, which is empty when
        /// none match.
        /// </summary>
        public List<Club> Clubs(string abbreviation, DataBase dataBase)
        {
            return Clubs(dataBase).Where(club => club.Abbreviation == abbreviation).ToList();
        }

        public List<Stage> Stages(DataBase dataBase)
        {
            return dataBase.Stages.Where(stage => stage.Competition == this).ToList();
        }

        /// <summary>
        /// Returns the first stage with that number; DataBase.Find throws DoesntExist when none has
        /// it.
        /// </summary>
        public Stage Stage(int number, DataBase dataBase)
        {
            return DataBase.Find(Stages(dataBase), stage => stage.Number == number);
        }
    }
}
