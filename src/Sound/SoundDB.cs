/*
 * Keeps registered sounds in a list searched linearly by name, so each name maps to at most one
 * record and a lookup returns the first match.
 */
using System;
using System.Collections.Generic;

namespace GameFramework.Sound
{
    class SoundRec
    {
        public string file;
        public string name;
        public SoundType type;
        public FMOD.Sound sound;
    }

    /* Database of registered sounds */
    class SoundDB
    {

        #region Fields

        private List<SoundRec> db = new List<SoundRec>();

        #endregion

        #region Methods

        private int FindSound(String name)
        {
            foreach (SoundRec rec in db)
            {
                if (rec.name == name)
                {
                    return db.IndexOf(rec);
                }
            }
            // An absent name gives -1, which the other methods treat as not found.
            return -1;
        }

        public bool AddRec(SoundRec rec)
        {
            if (FindSound(rec.name) < 0)
            {
                db.Add(rec);
                return true;
            }
            // A duplicate name leaves the existing record in place and returns false.
            return false;
        }

        public FMOD.Sound GetSound(String name)
        {
            int index = FindSound(name);
            return (index >= 0 ? db[index].sound : null);
        }

        public bool SoundExists(String name)
        {
            return FindSound(name) >= 0;
        }

        public bool IsEffect(String name)
        {
            // SoundManager calls this only after SoundExists has confirmed the name.
            return db[FindSound(name)].type == SoundType.EFFECT;
        }

        #endregion
    }
}
