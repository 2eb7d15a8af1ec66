/*
 * Spawns explosion bursts where particles of the attached system hit objects, one burst per
 * collision point. Start caches the source system that the collision callback reads events from.
 */
using UnityEngine;

using System.Collections.Generic;

namespace DigitalRuby.WeatherMaker
{
    [RequireComponent(typeof(ParticleSystem))]
    public class WeatherMakerParticleCollisionScript : MonoBehaviour
    {
        [Tooltip("Explosion particle system")]
        public ParticleSystem ExplosionParticleSystem;

        private ParticleSystem collisionParticleSystem;
        /// <summary>
        /// The list is reused and refilled by every collision callback.
        /// </summary>
        private readonly List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();

        void Start()
        {
            collisionParticleSystem = GetComponent<ParticleSystem>();
        }

        void Update()
        {

        }

        private void OnParticleCollision(GameObject obj)
        {
            if (ExplosionParticleSystem != null)
            {
                int count = collisionParticleSystem.GetCollisionEvents(obj, collisionEvents);
                var emission = ExplosionParticleSystem.emission;
                for (int i = 0; i < count; i++)
                {
                    ParticleCollisionEvent e = collisionEvents[i];
                    Vector3 intersection = e.intersection;
                    // The explosion system is moved to each hit point before it emits, so each
                    // burst starts there.
                    ExplosionParticleSystem.transform.position = intersection;
                    // Int Random.Range excludes its max, so +1 makes the count inclusive: a rate
                    // range of 5 to 10 gives 5–10 particles.
                    ExplosionParticleSystem.Emit(Random.Range((int)emission.rate.constantMin, (int)emission.rate.constantMax + 1));
                }
            }
        }
    }
}
