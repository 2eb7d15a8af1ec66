// Stand-in for the skeletal animation runtime: a plain animation player with no rendering. A skeleton data asset lists
// animations (with durations and timed events) and skins: <skeletondataasset name="x"><animation name="attack" duration="1"><event name="hit" time="0.5"/></animation><skin name="red"/></skeletondataasset>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Spine
{
    public class EventData { public string Name { get; } public float Time { get; } public EventData(string name, float time) { Name = name; Time = time; } }
    public class Event { public EventData Data { get; } public Event(EventData data) { Data = data; } }

    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }
        public List<EventData> Events { get; } = new List<EventData>();
        public Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class Skin
    {
        public string Name { get; }
        /// <summary>The names of the skins whose attachments this one holds.</summary>
        public HashSet<string> Attachments { get; } = new HashSet<string>();
        public Skin(string name) { Name = name; }
        public void AddAttachments(Skin other) { if (other != null) Attachments.UnionWith(other.Attachments); }
        public void Clear() => Attachments.Clear();
    }

    public class SkeletonData
    {
        public List<Animation> Animations { get; } = new List<Animation>();
        public List<Skin> Skins { get; } = new List<Skin>();
        public Skin DefaultSkin => FindSkin("default");
        public Skin FindSkin(string name) => Skins.FirstOrDefault(s => s.Name == name);
        public Animation FindAnimation(string name) => Animations.FirstOrDefault(a => a.Name == name);
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public Skin Skin { get; set; }
        public Skeleton(SkeletonData data) { Data = data; Skin = data.DefaultSkin; }
        public void SetSkin(string name) => Skin = Data.FindSkin(name) ?? throw new ArgumentException("Skin not found: " + name, nameof(name));
        /// <summary>
        /// Both are empty in this stub, so nothing is posed; in the Spine runtime they reset bones
        /// and slots to the setup pose.
        /// </summary>
        public void SetToSetupPose() { }
        public void SetSlotsToSetupPose() { }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; internal set; }
        public float TrackTime { get; internal set; }
    }

    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; }
        public AnimationStateData(SkeletonData data) { SkeletonData = data; }
    }

    /// <summary>Plays one animation per track on engine time: Event at each event's time, Complete at the end of each pass.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;
        public AnimationStateData Data { get; }
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();
        public AnimationState(AnimationStateData data) { Data = data; }

        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out TrackEntry e) ? e : null;
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation a = Data.SkeletonData.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return tracks[trackIndex] = new TrackEntry { Animation = a, TrackIndex = trackIndex, Loop = loop };
        }
        public void ClearTracks() => tracks.Clear();
        /// <summary>
        /// Empty in this stub, so no track's animation is applied to any bone or slot, unlike the
        /// Spine runtime, which poses the skeleton from the tracks here.
        /// </summary>
        public void Apply(Skeleton skeleton) { }

        internal void Update(float delta)
        {
            foreach (TrackEntry e in tracks.Values.ToList())
            {
                float before = e.TrackTime, after = before + delta, d = e.Animation.Duration;
                e.TrackTime = after;
                if (d <= 0f) { Complete?.Invoke(e); if (!e.Loop && GetCurrent(e.TrackIndex) == e) tracks.Remove(e.TrackIndex); continue; }
                // Every pass crossed in this step: its events, then Complete.
                for (int pass = (int)(before / d); pass * d <= after && GetCurrent(e.TrackIndex) == e; pass++)
                {
                    if (!e.Loop && pass > 0) break;
                    foreach (EventData ev in e.Animation.Events)
                    {
                        float at = pass * d + ev.Time;
                        if (at >= before && at < after && GetCurrent(e.TrackIndex) == e) Event?.Invoke(e, new Event(ev));
                    }
                    float end = (pass + 1) * d;
                    if (end > before && end <= after)
                    {
                        Complete?.Invoke(e);
                        // In this stub a non-looping entry leaves its track once Complete fires,
                        // so GetCurrent then gives null; the Spine runtime keeps it current, held
                        // at its end.
                        if (!e.Loop && GetCurrent(e.TrackIndex) == e) tracks.Remove(e.TrackIndex);
                    }
                }
            }
        }
    }
}

namespace Spine.Unity
{
    public class AtlasAssetBase : UnityEngine.Object { public Material PrimaryMaterial { get; } = new Material(); }

    /// <summary>The asset a skeleton is made from: its animations, events and skins.</summary>
    public class SkeletonDataAsset : UnityEngine.Object, IXmlAsset
    {
        public AtlasAssetBase[] atlasAssets = { new AtlasAssetBase() };
        SkeletonData data;
        /// <summary>
        /// quiet is ignored and the result is whatever ReadXml built, null before that; the Spine
        /// runtime reads and caches the skeleton data on the first call.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet) => data;
        public void ReadXml(XElement element, AssetSource source)
        {
            data = new SkeletonData();
            foreach (XElement a in element.Elements("animation"))
            {
                var anim = new Animation((string)a.Attribute("name"), (float?)a.Attribute("duration") ?? 1f);
                anim.Events.AddRange(a.Elements("event").Select(e => new EventData((string)e.Attribute("name"), (float?)e.Attribute("time") ?? 0f)));
                data.Animations.Add(anim);
            }
            foreach (string s in element.Elements("skin").Select(e => (string)e.Attribute("name")).Prepend("default").Distinct())
            {
                var skin = new Skin(s);
                skin.Attachments.Add(s);
                data.Skins.Add(skin);
            }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public float timeScale = 1f;
        [NonSerialized] Skeleton skeletonValue;
        [NonSerialized] AnimationState stateValue;
        /// <summary>The animation playing on track 0.</summary>
        public string AnimationName => stateValue?.GetCurrent(0)?.Animation.Name;
        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public Skeleton Skeleton => skeletonValue;
        public Skeleton skeleton => skeletonValue;
        public AnimationState AnimationState => stateValue;
        public AnimationState state => stateValue;

        void Awake() => Initialize(false);

        /// <summary>Builds the skeleton and its animation state from skeletonDataAsset (again when overwrite).</summary>
        public void Initialize(bool overwrite)
        {
            if (skeletonValue != null && !overwrite) return;
            SkeletonData data = skeletonDataAsset?.GetSkeletonData(false);
            if (data == null) { skeletonValue = null; stateValue = null; return; }
            skeletonValue = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeletonValue.SetSkin(initialSkinName);
            stateValue = new AnimationState(new AnimationStateData(data));
        }

        void Update() => stateValue?.Update(Time.deltaTime * timeScale);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSkin : Attribute
    {
        public SpineSkin(string path = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false, bool defaultAsEmptyString = false) { }
    }
}

namespace Spine.Unity.AttachmentTools
{
    public static class AttachmentToolsExtensions
    {
        /// <summary>A copy of the skin whose attachments would share one atlas; the new material and atlas come out.</summary>
        public static Skin GetRepackedSkin(this Skin skin, string newName, Material materialPropertySource, out Material outputMaterial, out Texture2D outputTexture)
        {
            var repacked = new Skin(newName);
            repacked.AddAttachments(skin);
            // No packing in this stub: the texture is a blank named Texture2D and the material
            // copies only the source's shader, where the Spine runtime draws the attachments into
            // a new atlas.
            outputMaterial = new Material { name = newName, shader = materialPropertySource?.shader };
            outputTexture = new Texture2D { name = newName };
            return repacked;
        }
    }
}
