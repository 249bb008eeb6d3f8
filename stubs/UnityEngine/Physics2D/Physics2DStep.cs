// Stand-in-only part of the Unity engine stand-in: what the engine's 2D physics does in each fixed
// step, after FixedUpdate (EngineLoop calls Simulate). No gravity, forces or response: a kinematic
// body moves its transform by velocity and angularVelocity (degrees) times fixedDeltaTime; dynamic
// and static bodies stay where they are put. Then contacts are found from the world bounds of the
// enabled colliders on live, active objects, as the engine's rules pair them: a pair needs a
// non-static body on one side (a collider without a Rigidbody2D is static), colliders of one body
// never pair, and the layer collision matrix is honoured. A pair with a trigger gets
// OnTriggerEnter2D on the step its bounds begin to overlap, OnTriggerStay2D on each later step,
// OnTriggerExit2D on the step it ends (bounds apart, or a collider destroyed, disabled or
// inactive), sent to both objects with the other Collider2D. A pair of solid colliders where a
// kinematic body that moved this step meets a dynamic one gets OnCollisionEnter2D with a
// Collision2D on the step it begins (OnCollisionStay2D/Exit2D: nothing in the game declares them).
// Messages go out after the step's pairs are found, the way SendMessage delivers them.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Physics2DStep
    {
        struct Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public float minX, minY, maxX, maxY;
        }

        sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger;
            public int seen;
        }

        struct Message
        {
            public string name;
            public Collider2D a, b;
        }

        static readonly List<Entry> s_entries = new List<Entry>();
        static readonly Dictionary<long, Contact> s_contacts = new Dictionary<long, Contact>();
        static readonly List<long> s_ended = new List<long>();
        static readonly List<Message> s_messages = new List<Message>();
        static int s_step;

        internal static void Reset()
        {
            s_entries.Clear();
            s_contacts.Clear();
            s_ended.Clear();
            s_messages.Clear();
            s_step = 0;
        }

        internal static void Simulate()
        {
            s_step++;
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (rb.bodyType != RigidbodyType2D.Kinematic || (rb.velocity == Vector2.zero && rb.angularVelocity == 0f))
                {
                    continue;
                }
                rb.position += rb.velocity * dt;
                if (rb.angularVelocity != 0f)
                {
                    rb.rotation += rb.angularVelocity * dt;
                }
                rb.m_movedStep = s_step;
            }

            FindContacts();
            EndContacts();

            foreach (Message m in s_messages)
            {
                Deliver(m);
            }
            s_messages.Clear();
        }

        static void FindContacts()
        {
            s_entries.Clear();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!Physics2D.IsQueryable(c))
                {
                    continue;
                }
                Bounds bounds = c.bounds;
                Vector3 min = bounds.min, max = bounds.max;
                s_entries.Add(new Entry { collider = c, body = c.attachedRigidbody, minX = min.x, minY = min.y, maxX = max.x, maxY = max.y });
            }

            for (int i = 0; i < s_entries.Count; i++)
            {
                Entry p = s_entries[i];
                int layerMask = Physics2D.GetLayerCollisionMask(p.collider.gameObject.layer);
                for (int j = i + 1; j < s_entries.Count; j++)
                {
                    Entry q = s_entries[j];
                    if (p.minX > q.maxX || q.minX > p.maxX || p.minY > q.maxY || q.minY > p.maxY)
                    {
                        continue;
                    }
                    if ((!Simulated(p.body) && !Simulated(q.body)) || (p.body != null && ReferenceEquals(p.body, q.body)))
                    {
                        continue;
                    }
                    if ((layerMask & (1 << q.collider.gameObject.layer)) == 0)
                    {
                        continue;
                    }
                    Touch(p, q);
                }
            }
        }

        // A body that takes part in contacts: dynamic or kinematic.
        static bool Simulated(Rigidbody2D body)
        {
            return body != null && body.bodyType != RigidbodyType2D.Static;
        }

        static void Touch(Entry p, Entry q)
        {
            int idP = p.collider.GetInstanceID(), idQ = q.collider.GetInstanceID();
            long key = idP < idQ ? ((long)idP << 32) | (uint)idQ : ((long)idQ << 32) | (uint)idP;
            bool trigger = p.collider.isTrigger || q.collider.isTrigger;
            if (s_contacts.TryGetValue(key, out Contact contact))
            {
                contact.seen = s_step;
                if (contact.trigger)
                {
                    s_messages.Add(new Message { name = "OnTriggerStay2D", a = p.collider, b = q.collider });
                }
                return;
            }
            s_contacts[key] = new Contact { a = p.collider, b = q.collider, trigger = trigger, seen = s_step };
            if (trigger)
            {
                s_messages.Add(new Message { name = "OnTriggerEnter2D", a = p.collider, b = q.collider });
            }
            else if (MovedInto(p.body, q.body) || MovedInto(q.body, p.body))
            {
                s_messages.Add(new Message { name = "OnCollisionEnter2D", a = p.collider, b = q.collider });
            }
        }

        // A kinematic body that moved this step meeting a dynamic one.
        static bool MovedInto(Rigidbody2D mover, Rigidbody2D other)
        {
            return mover != null && mover.bodyType == RigidbodyType2D.Kinematic && mover.m_movedStep == s_step
                && other != null && other.bodyType == RigidbodyType2D.Dynamic;
        }

        // Contacts not seen this step have ended.
        static void EndContacts()
        {
            foreach (KeyValuePair<long, Contact> pair in s_contacts)
            {
                Contact contact = pair.Value;
                if (contact.seen == s_step)
                {
                    continue;
                }
                s_ended.Add(pair.Key);
                if (contact.trigger)
                {
                    s_messages.Add(new Message { name = "OnTriggerExit2D", a = contact.a, b = contact.b });
                }
            }
            foreach (long key in s_ended)
            {
                s_contacts.Remove(key);
            }
            s_ended.Clear();
        }

        // To both objects: Enter and Stay while the receiver is live, Exit while it is not destroyed.
        static void Deliver(Message m)
        {
            bool exit = m.name == "OnTriggerExit2D";
            Send(m, m.a, m.b, exit);
            Send(m, m.b, m.a, exit);
        }

        static void Send(Message m, Collider2D own, Collider2D other, bool exit)
        {
            GameObject go = own.m_gameObject;
            if (!Object.IsAlive(go) || !(exit || go.IsLive))
            {
                return;
            }
            object arg = other;
            if (m.name == "OnCollisionEnter2D")
            {
                Vector2 incoming = other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector2.zero;
                Vector2 mine = own.attachedRigidbody != null ? own.attachedRigidbody.velocity : Vector2.zero;
                arg = new Collision2D(other, own, incoming - mine);
            }
            EngineLoop.SendMessage(go, m.name, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
