// Stand-in for Unity engine's built-in components: Camera, Canvas, AudioListener, AudioSource, Rigidbody2D (moves its object
// by its velocity, no collisions), the 2D colliders (shapes only) and Animator (parameters and states, no animation asset).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        // A plain fixed mapping: a 1280x720 screen centred on the world origin, one world unit a pixel.
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x - 640f, position.y - 360f, position.z);
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        // With no clip length, a sound plays until stopped (or its object goes inactive).
        public bool isPlaying => playing && isActiveAndEnabled;

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public enum ForceMode2D
    {
        Impulse = 1,
    }

    // Moved by the frame (after FixedUpdate): gravityScale * (0, -9.81), drag as Box2D's damping, forces over a unit mass.
    public sealed class Rigidbody2D : Component
    {
        static readonly Vector2 Gravity = new Vector2(0f, -9.81f);
        Vector2 force;
        float torque;

        public Vector2 velocity { get; set; }

        public float angularVelocity { get; set; }

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public float gravityScale { get; set; } = 1f;

        // Degrees about z.
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                Vector3 euler = transform.eulerAngles;
                transform.eulerAngles = new Vector3(euler.x, euler.y, value);
            }
        }

        public void AddForce(Vector2 force)
        {
            this.force = new Vector2(this.force.x + force.x, this.force.y + force.y);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity = new Vector2(velocity.x + force.x, velocity.y + force.y);
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            angularVelocity += torque * Mathf.Rad2Deg;
        }

        internal void Step(float dt)
        {
            float damping = 1f / (1f + dt * drag);
            velocity = new Vector2(
                (velocity.x + (Gravity.x * gravityScale + force.x) * dt) * damping,
                (velocity.y + (Gravity.y * gravityScale + force.y) * dt) * damping);
            angularVelocity = (angularVelocity + torque * Mathf.Rad2Deg * dt) / (1f + dt * angularDrag);
            force = Vector2.zero;
            torque = 0f;
            transform.position = transform.position + new Vector3(velocity.x * dt, velocity.y * dt, 0f);
            if (angularVelocity != 0f)
            {
                rotation += angularVelocity * dt;
            }
        }
    }

    // Trigger shapes only: the stand-in detects no collisions (tests call OnTriggerEnter2D and the like).
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
    }

    // Holds its parameters and its current state. With no animation asset, the state that the code asks for next
    // (GetCurrentAnimatorStateInfo(0).IsName) counts as reached once a bool or trigger parameter leading to it is set;
    // Play enters the state given.
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, float> parameters = new Dictionary<int, float>();
        int state;
        bool transitionPending;

        public static int StringToHash(string name)
        {
            // FNV-1a over UTF-8: the same name always gives the same id.
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                hash = (hash ^ b) * 16777619;
            }
            return unchecked((int)hash);
        }

        public void SetBool(int id, bool value)
        {
            parameters[id] = value ? 1f : 0f;
            transitionPending = true;
        }

        public void SetTrigger(int id)
        {
            parameters[id] = 1f;
            transitionPending = true;
        }

        public void SetFloat(int id, float value)
        {
            parameters[id] = value;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            state = stateNameHash;
            transitionPending = false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(this);

        internal bool IsInState(int hash)
        {
            if (hash != state && transitionPending)
            {
                state = hash;
                transitionPending = false;
            }
            return hash == state;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly Animator animator;

        internal AnimatorStateInfo(Animator animator)
        {
            this.animator = animator;
        }

        public bool IsName(string name) => animator.IsInState(Animator.StringToHash(name));
    }
}
