/*
 * Lazily created singleton that queues map objects and calls AssignBoundingBox on a limited number
 * of them per Tick, so the work spreads over many calls; something must call Tick repeatedly to
 * drain the queue.
 */
using System.Collections.Generic;

namespace Dorvorio.Pres.MapObjects
{
    public class BoundingBoxFactory
    {
        public static BoundingBoxFactory Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new BoundingBoxFactory();
                }
                return _instance;
            }
        }
        public static void Shutdown()
        {
            _instance = null;
        }

        private Queue<MapObject> _pendingCreation = new Queue<MapObject>();

        private static BoundingBoxFactory _instance = null;
        
        public void QueueInstantiation(MapObject owner)
        {
            _pendingCreation.Enqueue(owner);
        }
        
        /// <summary>
        /// Tick(3) with two objects queued handles both and stops on the empty check, while a count
        /// of 0 or less handles none.
        /// </summary>
        public void Tick(int maxSpawnCount = 1)
        {
            if (_pendingCreation.Count == 0)
                return;

            for (var i = 0; i < maxSpawnCount; i++)
            {
                _pendingCreation.Dequeue().AssignBoundingBox();
                
                if (_pendingCreation.Count == 0)
                    break;
            }
        }
    }
}
