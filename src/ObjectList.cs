/*
 * Keeps the single list of live game objects and advances them each frame. AddObject and
 * DeleteObject only queue changes, though they update the player list and the level editor
 * reference at once. Update applies the queues first, then moves every awake object, holds it
 * inside the terrain box, and tests each pair of collideable objects for overlapping bounding
 * boxes, calling Collided on both. Ray picking against bounding spheres is also offered here.
 */
using System;
using System.Collections.Generic;
using GameFramework.Objects;
using GameFramework.Objects.Agents;
using GameFramework.Effects;
using Axiom.Math;

namespace GameFramework
{
    class ObjectList
    {
        /// <summary>
        /// Set by the first construction only; Instance returns it.
        /// </summary>
        private static ObjectList instance;

        private List<StdObject> _objects;
        private List<StdObject> _toAdd;
        private List<StdObject> _toDelete;
        private List<PlayerAgent> _players;
        private LevelEditorAgent _leveleditor;

        /// <summary>
        /// Counter behind the ids handed out by AddObject.
        /// </summary>
        private UInt64 _id;

        internal ObjectList()
        {
            // A second ObjectList leaves Instance unchanged and its own lists unset.
            if (instance == null)
            {
                instance = this;
                _objects = new List<StdObject>();
                _toAdd = new List<StdObject>();
                _toDelete = new List<StdObject>();
                _players = new List<PlayerAgent>();
                _id = 0;
            }
        }

        public static ObjectList Instance
        {
            get { return instance; }
        }

        public List<PlayerAgent> Players
        {
            get { return _players; }
        }

        public List<StdObject> Objects
        {
            get { return _objects; }
        }

        public LevelEditorAgent LevelEditor
        {
            get { return _leveleditor; }
        }

        public Int32 PlayerIndex(PlayerAgent player)
        {
            return _players.IndexOf(player);
        }

        //This method is here because it belongs somewhere and doesn't have a better place yet.
        //This method has nothing to do with the Object List.  
        public Boolean RaySphereCollision(Vector3 raystart, Vector3 rayslope, Vector3 spherecenter, float sphererad, out float t)
        {
            t = 0;
            // Solves |m + t*rayslope|^2 = r^2 as a*t^2 + b*t + c = 0. For example, start (0,0,0),
            // slope (1,0,0), centre (5,0,0) and radius 1 give a=1, b=-10, c=24 and discriminant 4,
            // so the roots are 6 and 4 and t=4.
            Vector3 m = raystart - spherecenter;
            float a = rayslope.Dot(rayslope);
            float b = 2*m.Dot(rayslope);
            float c = m.Dot(m) - sphererad * sphererad;
            float discriminant = b * b - 4 * a * c;
            if (discriminant < 0)
                return false;
            discriminant = (float)Math.Sqrt(discriminant);
            a *= 2;
            float t1 = (-b + discriminant) / a;
            float t2 = (-b - discriminant) / a;

            // t is the nearest root that is not behind the ray start, measured in multiples of
            // rayslope.
            if (t1 < 0 && t2 < 0)
                return false;
            else if (t1 < 0)
                t = t2;
            else if (t2 < 0)
                t = t1;
            else 
                t = Math.Min(t1, t2);

            return true;
        }

        //returns closest object that collides with the ray.
        public StdObject GetCollsionObject(Vector3 raystart, Vector3 rayslopes)
        {
            StdObject obj = null;
            // Hits with t of 100000000 or more are ignored, and when two hits have equal t the
            // earlier object in the list wins.
            float mint = 100000000;
            foreach (StdObject o in _objects)
            {
                if (o.BoundingBox != null)
                {
                    float t;
                    // Each box is approximated by the sphere through its corners: its centre plus
                    // half the diagonal length.
                    if (RaySphereCollision(raystart, rayslopes, o.BoundingBox.Center, (o.BoundingBox.Maximum - o.BoundingBox.Minimum).Length / 2, out t))
                    {
                        if (t < mint)
                        {
                            mint = t;
                            obj = o;
                        }
                    }
                }
            }
            return obj;
        }

        public UInt64 AddObject(StdObject obj)
        {
            // Duplicates are detected only among still-pending additions. The id counter advances
            // on every call, duplicates included, so the first call returns 1.
            if (!_toAdd.Contains(obj))
            {
                _toAdd.Add(obj);
                // Player and level editor references are set now, before the object reaches the
                // main list.
                if (obj.IsPlayer)
                    _players.Add((PlayerAgent)obj);
                else if (obj is LevelEditorAgent)
                    _leveleditor = (LevelEditorAgent)obj;
            }
            _id++;
            return _id;
        }

        public void DeleteObject(StdObject obj)
        {
            if(!_toDelete.Contains(obj))
            {
                _toDelete.Add(obj);
                // Players leave the player list immediately, while the object itself stays in
                // Objects until ApplyPendingDeletions.
                if (obj.IsPlayer)
                    _players.Remove((PlayerAgent)obj);
                if (obj is LevelEditorAgent)
                    _leveleditor = null;
            }
        }

        public void ApplyPendingAdditions()
        {
            foreach (StdObject o in _toAdd)
            {
                _objects.Add(o);
                // Attach runs once the object is in the list.
                o.Attach();
            }
            _toAdd.Clear();
        }

        public void ApplyPendingDeletions()
        {
            foreach (StdObject o in _toDelete)
            {
                _objects.Remove(o);
                // Movement is deactivated before Detach, and only if the object has one.
                if(o.Movement != null)
                    o.Movement.Deactivate();
                o.Detach();
            }
            _toDelete.Clear();
        }

        public void Update(float timeSinceLast)
        {
            //Never let elapsed time exceed 1/8th of a second.
            timeSinceLast = timeSinceLast > 0.125f ? 0.125f : timeSinceLast;
            // Additions go first, so an object that is added and deleted before the same Update is
            // added and then removed in it.
            ApplyPendingAdditions();
            ApplyPendingDeletions();
            // The allowed region runs from the origin to the terrain extents.
            AxisAlignedBox box = new AxisAlignedBox(Vector3.Zero, Global.Terrain.TerrainExtents);
            for (int i = 0; i < _objects.Count; i++)
            {
                if (_objects[i].IsAwake)
                {
                    // The position before movement is kept so that a player leaving the region can
                    // be put back.
                    Vector3 pos = _objects[i].Position;
                    _objects[i].PreUpdate(timeSinceLast);
                    _objects[i].Movement.Update(timeSinceLast);
                    if (!box.Intersects(_objects[i].Position))
                    {
                        // Out of bounds, players are stopped and returned, while other objects get
                        // HP 0.
                        if (_objects[i].IsPlayer)
                        {
                            _objects[i].Velocity = Vector3.Zero;
                            _objects[i].Position = pos;
                        }
                        else
                            _objects[i].HP = 0;

                    }
                    if (_objects[i].BoundingBox != null && _objects[i].IsCollideable)
                    {
                        // Starting j after i tests each pair once and tells both objects of the
                        // collision; pairs where one owns the other are skipped.
                        for (int j = i + 1; j < _objects.Count; j++)
                        {
                            if (_objects[i].Owner != _objects[j] && _objects[j].Owner != _objects[i] && _objects[j].IsAwake &&
                                _objects[j].BoundingBox != null && _objects[j].IsCollideable && _objects[i].BoundingBox.Intersects(_objects[j].BoundingBox))
                            {
                                _objects[i].Collided(_objects[j], timeSinceLast);
                                _objects[j].Collided(_objects[i], timeSinceLast);
                            }
                        }
                    }
                    // PostUpdate runs for every awake object, whether it collided or not.
                    _objects[i].PostUpdate(timeSinceLast);
                }
            }
        }
    }
}
