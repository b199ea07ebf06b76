// Stands in for the Unity engine: ParticleSystem (keeps play state and settings; emits nothing visible) and physics (no simulation).
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14
    }

    /// <summary>A particle effect: Play/Stop switch its state; particles live for none of their time here.</summary>
    public sealed class ParticleSystem : Component
    {
        bool mPlaying;
        readonly MainModuleData mMain = new MainModuleData();
        readonly EmissionModuleData mEmission = new EmissionModuleData();
        readonly ShapeModuleData mShape = new ShapeModuleData();

        internal sealed class MainModuleData
        {
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        }

        internal sealed class EmissionModuleData
        {
            public bool enabled = true;
        }

        internal sealed class ShapeModuleData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public SkinnedMeshRenderer skinnedMeshRenderer;
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MainModule
        {
            readonly MainModuleData mData;

            internal MainModule(MainModuleData data)
            {
                mData = data;
            }

            public MinMaxCurve startSpeed { get { return mData.startSpeed; } set { mData.startSpeed = value; } }
            public MinMaxCurve startSize { get { return mData.startSize; } set { mData.startSize = value; } }
            public MinMaxGradient startColor { get { return mData.startColor; } set { mData.startColor = value; } }
        }

        public struct EmissionModule
        {
            readonly EmissionModuleData mData;

            internal EmissionModule(EmissionModuleData data)
            {
                mData = data;
            }

            public bool enabled { get { return mData.enabled; } set { mData.enabled = value; } }
        }

        public struct ShapeModule
        {
            readonly ShapeModuleData mData;

            internal ShapeModule(ShapeModuleData data)
            {
                mData = data;
            }

            public bool enabled { get { return mData.enabled; } set { mData.enabled = value; } }
            public ParticleSystemShapeType shapeType { get { return mData.shapeType; } set { mData.shapeType = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return mData.skinnedMeshRenderer; } set { mData.skinnedMeshRenderer = value; } }
        }

        public MainModule main
        {
            get { return new MainModule(mMain); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(mEmission); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(mShape); }
        }

        public bool isPlaying
        {
            get { return mPlaying; }
        }

        public void Play()
        {
            Play(true);
        }

        /// <summary>Starts this system (and those below it if withChildren).</summary>
        public void Play(bool withChildren)
        {
            ForEach(withChildren, p => p.mPlaying = true);
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored, so both behaviours only clear the playing flag. In Unity,
            // StopEmittingAndClear also removes the particles already alive, while StopEmitting
            // lets them finish their lifetime.
            ForEach(withChildren, p => p.mPlaying = false);
        }

        /// <summary>Particles are not simulated here, so emitting adds none.</summary>
        public void Emit(int count)
        {
        }

        /// <summary>True while playing: no particle outlives a stop here.</summary>
        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            bool alive = false;
            ForEach(withChildren, p => alive |= p.mPlaying);
            return alive;
        }

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(p);
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    /// <summary>A body; there is no physics step here, so forces move nothing.</summary>
    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    /// <summary>Scene queries: there are no physics colliders in the world here, so nothing is hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
