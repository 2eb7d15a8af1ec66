/*
 * Tests the battle animation layer over the spine bundles. BattleEffectManager queues turns for
 * the player and the enemy, plays each side's BattleSpineEvent with an optional pooled effect, and
 * reports events and the end of a queue to Lua global functions. The constructor sets up
 * resources, the bundle loader, logging and a Lua environment whose callbacks print their
 * arguments. The Lua property then reads those reports back from the log. Role makes a character
 * under a shared stage, lets the manager build its skeleton and skin, registers its side and
 * starts its default animation.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using XLua;
using Xunit;

namespace Game.Tests
{
    /// <summary>The battle's skeletal animation: BattleEffectManager (spine part), BattleSpineEvent and SystemHelp.CheckSpineSkin,
    /// over the spine bundles, with Lua callbacks that print what they get.</summary>
    public class SpineTests : GameTest
    {
        /// <summary>
        /// Both callbacks print with a "lua " prefix. tostring and the nil check let them print
        /// even when an argument is nil.
        /// </summary>
        const string Callbacks = @"
function CallBackSpineEnd(a, b) print('lua end ' .. tostring(a) .. ' ' .. tostring(b)) end
function CallBackSpineEvent(info, ani, ev) print('lua event ' .. (info and info._AniName or 'nil') .. ' ' .. ani .. ' ' .. ev) end";

        readonly BattleEffectManager m;
        readonly Transform stage = new GameObject("Stage").transform;

        public SpineTests()
        {
            InstallResources();
            Make<ABLoad>();
            Make<SystemHelp>()._DebugError = true;
            Make<DebugManager>();
            // The callbacks are defined before the manager is made and before the first frame
            // runs.
            AddLuaScript.luaEnv = new LuaEnv();
            AddLuaScript.luaEnv.DoString(Callbacks);
            m = Make<BattleEffectManager>();
            m._DefultSpine = "default_spine";
            m._DefultSkeletonData = "default_SkeletonData";
            m._DefultSkin = "normal";
            // wait is registered with AddLoop before any role uses it as its default animation.
            m.AddLoop("wait");
            Host.Frame();
        }

        /// <summary>
        /// The Lua environment is static, so it is cleared before the base cleanup.
        /// </summary>
        public override void Dispose() { AddLuaScript.luaEnv = null; base.Dispose(); }

        /// <summary>
        /// Drops the 9-character "Log: lua " prefix from the captured lines.
        /// </summary>
        string[] Lua => Logs.Where(l => l.StartsWith("Log: lua ")).Select(l => l.Substring(9)).ToArray();

        BattleSpineEvent Role(bool isPlayer, string name, string skin)
        {
            var go = new GameObject(name);
            go.transform.SetParent(stage);
            var be = go.AddComponent<BattleSpineEvent>();
            // Create builds the skeleton by name with the requested skin. InitSpineEvent then
            // marks the event component as the player or enemy side before its default animation
            // starts.
            m.Create(go, name, skin);
            m.InitSpineEvent(isPlayer, m.GetBattleSpineEvent(go));
            be.InitAnimation(isPlayer, "wait");
            return be;
        }

        /// <summary>
        /// The renderer's sorting order shows which side is drawn on top.
        /// </summary>
        static int Order(Component c) => c.GetComponent<MeshRenderer>().sortingOrder;

        [Fact]
        public void BattleEffectManager_plays_the_queue_in_turn_with_a_pooled_effect_and_tells_Lua_at_the_end()
        {
            BattleSpineEvent player = Role(true, "hero", "gold"), enemy = Role(false, "monster", "dark");
            // The queue is the player attacking with the slash effect, then the enemy playing hit.
            m.AddSpineAnimation(true, "attack", "slash", false, "");
            m.AddSpineAnimation(false, "hit", "", false, "");
            m.StartPlayAnimation();
            Assert.False(m.CheckPlayEnd());
            Assert.Equal("attack", player.sk.AnimationName);
            BattleSpineEvent fx = stage.GetComponentsInChildren<BattleSpineEvent>().Single(b => b._IsEffect);
            // While the player acts its order is 2, above the enemy's 1, and the effect sits on
            // top at 4. The two sides swap on the enemy's turn.
            Assert.Equal((2, 1, 4), (Order(player), Order(enemy), Order(fx)));
            Assert.Equal("slash", fx._EffectABName);

            Host.Run(0.85f); // attack (0.8 s, its event at 0.4) ends: the enemy's turn
            Assert.Equal("wait", player.sk.AnimationName);
            Assert.Equal("hit", enemy.sk.AnimationName);
            Assert.Equal((1, 2), (Order(player), Order(enemy)));
            // When the attack ends, the effect is hidden and returned to the pool under its bundle
            // name.
            Assert.False(fx.gameObject.activeSelf);
            Assert.Same(fx.gameObject, m._PoolEffect["slash"].Single());

            Host.Run(0.5f);
            // Lua has received one event call during the attack and one end call after the last
            // queued animation.
            Assert.Equal(new[] { "event attack attack hit", "end 结束 hit" }, Lua);
            Assert.True(m.CheckPlayEnd());
            Assert.Equal("wait", enemy.sk.AnimationName);

            // A second queue reuses the pooled effect object, leaving the pool list for slash
            // empty.
            m.AddSpineAnimation(true, "attack", "slash", false, "");
            m.StartPlayAnimation();
            Assert.True(fx.gameObject.activeSelf);
            Assert.Empty(m._PoolEffect["slash"]);
            Host.Run(0.7f);
            // StopAllCor, run mid-animation, destroys the effects and clears the pool. After a
            // frame the destroyed object compares false, and the player reference is dropped.
            m.StopAllCor();
            Assert.Empty(m._PoolEffect);
            Host.Frame();
            Assert.False(fx);
            Assert.Null(m._BattleSpineEventPlayer);
            Assert.False(m.CheckPlayEnd());
            // Starting with an empty queue goes straight to the end callback with an empty name.
            m.StartPlayAnimation();
            Assert.Equal("end 结束 ", Lua.Last());
        }

        [Fact]
        public void BattleEffectManager_Create_falls_back_to_the_default_skeleton_and_skin_and_OptimizeSkin_repacks()
        {
            // hero lacks the skin none, and ghost has no skeleton of its own. Both fall back: hero
            // to the default skin, ghost to the default skeleton and skin, with an error logged
            // for each missing skin.
            BattleSpineEvent hero = Role(true, "hero", "none"), ghost = Role(false, "ghost", "gold");
            Assert.Equal("hero_SkeletonData", hero.sk.skeletonDataAsset.name);
            Assert.Equal("default_SkeletonData", ghost.sk.skeletonDataAsset.name);
            Assert.Equal("normal", hero.sk.Skeleton.Skin.Name);
            Assert.Equal("normal", ghost.sk.Skeleton.Skin.Name);
            Assert.Contains("Error: 龙骨hero没有皮肤none", Logs);
            Assert.Contains("Error: 龙骨ghost没有皮肤gold", Logs);

            // SetSkin tries the requested skin, then _DefultSkin. With both missing from the
            // default skeleton, it logs both errors in that order and keeps normal.
            m._DefultSkin = "gold";
            m.SetSkin(ghost.gameObject, "ghost", "dark");
            Assert.Contains("Error: 龙骨ghost没有皮肤gold", Logs.Skip(Logs.IndexOf("Error: 龙骨ghost没有皮肤dark")));
            Assert.Equal("normal", ghost.sk.Skeleton.Skin.Name);

            m.SetSkin(hero.gameObject, "hero", "gold");
            // OptimizeSkin swaps in a skin named Repacked skin that holds the attachments, and
            // leaves the gold skin in the skeleton data empty.
            m.OptimizeSkin(hero.gameObject);
            Assert.Equal("Repacked skin", hero.sk.Skeleton.Skin.Name);
            Assert.Equal(new[] { "gold" }, hero.sk.Skeleton.Skin.Attachments);
            Assert.Empty(hero.sk.Skeleton.Data.FindSkin("gold").Attachments);
        }

        [Fact]
        public void BattleSpineEvent_plays_skins_defaults_hits_and_errors()
        {
            BattleSpineEvent player = Role(true, "hero", "normal"), enemy = Role(false, "monster", "normal");
            Host.Run(2.5f); // the looping default's passes never reach the manager
            Assert.Empty(Lua);
            // IsNullAnimation is case sensitive: Attack is missing, while attack exists.
            Assert.True(player.IsNullAnimation("Attack"));
            Assert.False(player.IsNullAnimation("attack"));

            // InitSkin merges the default and chosen skins into one named Equips. OptimizeSkin
            // then repacks it and renames the runtime material to match.
            player.InitSkin("gold");
            Assert.Equal("Equips", player.sk.Skeleton.Skin.Name);
            player.OptimizeSkin();
            Assert.Equal(new[] { "default", "gold" }, player.sk.Skeleton.Skin.Attachments.OrderBy(s => s));
            Assert.Equal("Repacked skin", player.runtimeMaterial.name);
            // An unknown skin gives an empty merged skin.
            player.InitSkin("none");
            Assert.Empty(player.sk.Skeleton.Skin.Attachments);

            // ChangeDefault sets a new default animation, and an effect name attaches an effect
            // that plays it too. Passing no effect hides and detaches the effect, which keeps the
            // last default it was given.
            player.ChangeDefault("hit", "slash");
            BattleSpineEvent fx = player._DefaultEffect;
            Assert.Equal(("hit", "hit", "hit"), (player.sk.AnimationName, fx.sk.AnimationName, fx._Default));
            Host.Run(0.6f); // the default "hit" ends without a turn change and the effect stays
            Assert.Empty(Lua);
            Assert.True(fx.gameObject.activeSelf);
            player.ChangeDefault("wait", "");
            Assert.Null(player._DefaultEffect);
            Assert.False(fx.gameObject.activeSelf);
            Assert.Equal("wait", fx._Default);

            // These sub-queue entries pass true as the fourth argument. After 0.85 s Lua has the
            // attack's event and an end naming attack, while the hit entry is held in
            // _SpineHitList.
            m.AddSpineAnimationSub(false, "attack", "", true, "");
            m.AddSpineAnimationSub(false, "hit", "", true, "");
            m.StartPlayAnimationSub();
            Host.Run(0.85f);
            Assert.Equal(new[] { "event attack attack hit", "end 结束 attack" }, Lua);
            Assert.Equal("hit", m._SpineHitList.Single()._AniName);

            // An unknown animation name logs an error, clears _Info, reports the end to Lua at
            // once and returns to wait.
            player.PlayAnimation(new SpineInfo2(), "fly", false);
            Assert.Contains("Error: 龙骨动画名字不存在fly", Logs);
            Assert.Null(player._Info);
            Assert.Equal("end 结束 fly", Lua.Last());
            Assert.Equal("wait", player.sk.AnimationName);
        }

        [Fact]
        public void CheckSpineSkin_is_true_when_the_skin_cannot_be_set()
        {
            // CheckSpineSkin returns true when the skin cannot be set: a null animation, one
            // without skeleton data, or a missing skin. It returns false only when the skin
            // exists.
            SystemHelp help = SystemHelp._Instance;
            Assert.True(help.CheckSpineSkin(null, "normal"));
            Assert.Contains("Error: CheckSpineSkin的SkeletonAnimation为null", Logs);
            var bare = Make<SkeletonAnimation>();
            Assert.True(help.CheckSpineSkin(bare, "normal"));
            SkeletonAnimation hero = Role(true, "hero", "gold").sk;
            Assert.True(help.CheckSpineSkin(hero, "dark"));
            Assert.False(help.CheckSpineSkin(hero, "gold"));
        }
    }
}
