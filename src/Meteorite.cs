/*
 * Physics body for one meteorite. It sets its own velocity, plays its trail particles, and passes
 * each collision it enters, and its destruction, to the callbacks a MeteoriteController assigns.
 */
using UnityEngine;

public class Meteorite : MonoBehaviour
{

    [SerializeField]
    SpriteRenderer      m_sprite;
    [SerializeField]
    Collider2D          m_collider;
    [SerializeField]
    Rigidbody2D         m_rigidBody;
    [SerializeField]
    ParticleSystem      m_particles;

    public System.Action<Collision2D> OnCollision = null;

    public System.Action OnDestroyMeteorite = null;

    public void SetDirection(Vector3 dir, float force)
    {
        // MeteoriteController passes a normalized dir, so force becomes the speed in units per
        // second.
        m_rigidBody.velocity = dir * force;
    }

    public void ShowParticles()
    {
        m_particles.Play();
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (OnCollision != null)
            OnCollision(collision);
    }

    void OnDestroy()
    {
        if (OnDestroyMeteorite != null)
            OnDestroyMeteorite();
    }
}
