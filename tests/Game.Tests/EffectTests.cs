/*
 * Exercises the pooled effect managers, the UI prefab spawner, the movie and map helpers and the
 * weather collision script. Each test builds its objects and steps time with Host.Frame or
 * Host.Run. Bundles installs resources and makes a SystemHelp and an ABLoad for the tests that
 * pull prefabs from bundles. Tests that must set fields before a component starts build the object
 * inactive, set the fields, then activate it.
 */
using System;
using System.IO;
using System.Linq;
using DigitalRuby.WeatherMaker;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EffectTests : GameTest
    {
        void Bundles()
        {
            InstallResources();
            Make<SystemHelp>();
            Make<ABLoad>();
        }

        [Fact]
        public void PoolManager_makes_a_prefab_when_the_pool_is_empty()
        {
            Bundles();
            var pools = Make<PoolManager>();
            var parent = new GameObject("Coins").transform;
            var pool = pools.CreateList();
            var used = pools.CreateList();
            // The pool is empty, so the prefab is instantiated from the bundle, placed under
            // parent and recorded in the used list.
            GameObject coin = pools.CreateFromPool(pool, used, parent, "Coin");
            Assert.Equal(("Coin(Clone)", "Coin"), (coin.name, coin.GetComponent<SpriteRenderer>().sprite.name));
            Assert.Same(parent, coin.transform.parent);
            Assert.Equal(new[] { coin }, used);
            // An unknown prefab name throws instead of returning null.
            Assert.Throws<ArgumentException>(() => pools.CreateFromPool(pool, used, parent, "Nothing"));
        }

        [Fact]
        public void JHEffectManager_makes_effects_by_name_and_pools_them_when_they_end()
        {
            Bundles();
            var effects = Make<JHEffectManager>();
            // With no prefab names registered, Create returns null.
            Assert.Null(effects.Create());
            effects.InitPrefabsName("Yanzi");
            effects.InitPrefabsName("Hudie");
            GameObject[] made = { effects.Create(), effects.Create(), effects.Create() };
            Assert.All(made, go => Assert.True(go.activeInHierarchy && go.transform.parent == effects.transform && go.name == go.GetComponent<JHEffect>()._PrefabsName + "(Clone)"));

            Host.Run(2.1f); // each reaches its End state (Hudie at 1.5 s, Yanzi at 2 s)
            Assert.Equal(made.OrderBy(g => g.GetInstanceID()), effects._Pool.OrderBy(g => g.GetInstanceID()));
            // Every effect logs this end message, Hudie ones included, so there are three.
            Assert.Equal(3, Logs.Count(l => l == "Log: yanzi结束播放"));

            effects._PreName.Clear(); // the pick is random: name one that is pooled
            effects.InitPrefabsName(made[0].GetComponent<JHEffect>()._PrefabsName);
            // Create takes the pooled object back and activates it instead of instantiating a new
            // one.
            GameObject reused = effects.Create();
            Assert.Contains(reused, made);
            Assert.True(reused.activeSelf);
            effects.ChangeMap();
            Host.Frame();
            Assert.Empty(effects._PreName);
            Assert.True(reused);
            // After a frame, ChangeMap has cleared the names and destroyed the two effects still
            // in the pool, while the active reused one stays.
            Assert.Equal(2, made.Count(g => g == null));
        }

        [Fact]
        public void ScreenClickEffectManager_shows_a_click_effect_where_clicked_and_reuses_it()
        {
            Bundles();
            Root.FUIRoot(); // the UI starts: its stage makes the "Stage Camera" (108 pixels to a unit on 1080 lines)
            var clicks = Make<ScreenClickEffectManager>();
            Input.Click(0, new Vector3(Screen.width / 2f + 108f, Screen.height / 2f, 0f));
            Host.Frame();
            GameObject effect = clicks.transform.GetChild(0).gameObject;
            // At 108 pixels to a unit, a click 108 pixels right of centre puts the effect at x =
            // 1.
            Assert.Equal(new Vector3(1f, 0f, 0f), effect.transform.position);
            Input.Click(1, Input.mousePosition);
            Host.Frame();
            Assert.Equal(1, clicks.transform.childCount); // the left press is not replayed in the right click's frame

            Host.Run(0.5f); // the Click state lasts 0.4 s
            Assert.False(effect.activeSelf);
            // When its state ends, the effect is switched off and returned to the pool rather than
            // destroyed.
            Assert.Equal(new[] { effect }, clicks._Pool);
            Input.Click(0, new Vector3(Screen.width / 2f, Screen.height / 2f - 216f, 0f));
            Host.Frame();
            Assert.True(effect.activeSelf);
            // 216 pixels below centre is -2 units; the pooled effect is reused, so no second child
            // appears.
            Assert.Equal(new Vector3(0f, -2f, 0f), effect.transform.position);
            Assert.Equal(1, clicks.transform.childCount);
        }

        [Fact]
        public void CreateUI_instantiates_each_named_prefab_from_Resources()
        {
            Directory.CreateDirectory(Path.Combine(Persistent, "Resources/Prefabs"));
            // The prefab's only component is GameMag, so counting GameMag instances counts spawned
            // prefabs.
            File.WriteAllText(Path.Combine(Persistent, "Resources/Prefabs/Tip.xml"), "<assets><gameobject name=\"Tip\"><GameMag/></gameobject></assets>");
            // Both roots point at Persistent, so Resources loads find the file just written.
            Host.Reset(Persistent, Persistent);
            var go = new GameObject("UI");
            go.SetActive(false);
            // The field is set while the object is inactive so the component sees it on start; the
            // name listed twice spawns two copies.
            go.AddComponent<CreateUI>()._UI = new[] { "Tip", "Tip" };
            go.SetActive(true);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<GameMag>().Length);
        }

        [Fact]
        public void MovieEnd_follows_its_animator()
        {
            var movie = new GameObject("Movie");
            movie.AddComponent<Animator>().states = "Open:0.5;Loop:1";
            var end = movie.AddComponent<MovieEnd>();
            Host.Run(0.6f);
            var info = (AnimatorStateInfo)typeof(MovieEnd).GetField("animatorInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(end);
            Assert.True(info.IsName("Loop"));
            // At 0.6 s, Open's 0.5 s has passed and 0.1 s of the one-second Loop, a normalized
            // time near 0.1; the range leaves room for frame steps.
            Assert.InRange(info.normalizedTime, 0.05f, 0.15f);
        }

        [Fact]
        public void MapHelp_starts_the_weather_only_when_set()
        {
            // A MapHelp with no _Weather must also start without error; the Logs check at the end
            // covers it.
            Make<MapHelp>();
            var go = new GameObject("Map");
            go.SetActive(false);
            var weather = new GameObject("Weather").AddComponent<WeatherMakerScript>();
            go.AddComponent<MapHelp>()._Weather = weather;
            go.SetActive(true);
            Host.Frame();
            Assert.True(weather.Started);
            Assert.DoesNotContain(Logs, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void WeatherMakerParticleCollisionScript_emits_explosions_at_each_hit()
        {
            var rain = new GameObject("Rain");
            var script = rain.AddComponent<WeatherMakerParticleCollisionScript>();
            ParticleSystem drops = rain.GetComponent<ParticleSystem>(); // required by the script, so it comes with it
            var boom = new GameObject("Explosion").AddComponent<ParticleSystem>();
            boom.rateMin = 2;
            boom.rateMax = 5;
            script.ExplosionParticleSystem = boom;
            var ground = new GameObject("Ground");
            Host.Frame();

            var counts = new int[6];
            for (int i = 0; i < 60; i++)
            {
                int before = boom.particleCount;
                drops.Collide(ground, new Vector3(i, -1f, 0f));
                // The index only runs 0 to 5, so a burst above rateMax would throw here. Each hit
                // must also move the explosion to the hit point.
                counts[boom.particleCount - before]++;
                Assert.Equal(new Vector3(i, -1f, 0f), boom.transform.position);
            }
            // Over 60 hits no burst falls below rateMin, and both bounds occur.
            Assert.Equal(0, counts[0] + counts[1]);
            Assert.True(counts[2] > 0 && counts[5] > 0);
            int total = boom.particleCount;
            drops.Collide(ground, new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f));
            // Two hits in one call emit two bursts, from 2×2 = 4 up to 2×5 = 10 particles.
            Assert.InRange(boom.particleCount - total, 4, 10);
        }
    }
}
