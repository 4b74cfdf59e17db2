/*
 * Stand-in for the A* Pathfinding Project: paths, the Seeker component and the AstarPath entry
 * point. There is no graph: every path is the straight line from its start to its end, computed at
 * once when it is started.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public abstract class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public OnPathDelegate callback;
        private bool done;

        public bool IsDone() => done;

        internal void Calculate()
        {
            vectorPath = Points();
            done = true;
        }

        protected abstract List<Vector3> Points();
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { startPoint = start, endPoint = end, callback = callback };
        }

        protected override List<Vector3> Points() => new List<Vector3> { startPoint, endPoint };
    }
}

public class AstarPath
{
    public static void StartPath(Path path)
    {
        path.Calculate();
        path.callback?.Invoke(path);
    }
}

/// <summary>Computes a path and hands it to pathCallback, which the entity's movement sets.</summary>
public class Seeker : MonoBehaviour
{
    public OnPathDelegate pathCallback;

    public Path StartPath(Path p)
    {
        AstarPath.StartPath(p);
        pathCallback?.Invoke(p);
        return p;
    }
}
