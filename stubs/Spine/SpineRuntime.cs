// Stand-in for the Spine runtime (Spine): skeleton data, bones, animations, event timelines and the
// AnimationState that plays animations on tracks. Plain state holders: nothing is skinned or drawn.
// AnimationState.Update really advances the tracks, raising Start, Event, Complete and End as the
// track time passes the animation's events and end, and starts queued (AddAnimation) entries.
using System;
using System.Collections.Generic;

namespace Spine
{
    public interface IUpdatable
    {
        void Update();
    }

    public class EventData
    {
        public EventData(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            Name = name;
        }

        public string Name { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            Time = time;
            Data = data;
            Int = data.Int;
            Float = data.Float;
            String = data.String;
        }

        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public override string ToString()
        {
            return Data.Name;
        }
    }

    public abstract class Timeline
    {
        protected Timeline(int frameCount)
        {
            Frames = new float[frameCount];
        }

        /// <summary>The time of each key frame.</summary>
        public float[] Frames { get; private set; }

        public int FrameCount => Frames.Length;
    }

    public class EventTimeline : Timeline
    {
        public EventTimeline(int frameCount) : base(frameCount)
        {
            Events = new Event[frameCount];
        }

        public Event[] Events { get; private set; }

        /// <summary>
        /// Sets the event of a key frame; the frame's time is the event's time.
        /// </summary>
        public void SetFrame(int frame, Event e)
        {
            Frames[frame] = e.Time;
            Events[frame] = e;
        }
    }

    public class Animation
    {
        public Animation(string name, List<Timeline> timelines, float duration)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            Name = name;
            // A null timeline list becomes an empty list here, whereas Spine's Animation
            // constructor throws ArgumentNullException for it.
            Timelines = timelines ?? new List<Timeline>();
            Duration = duration;
        }

        public string Name { get; private set; }
        public List<Timeline> Timelines { get; set; }
        public float Duration { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class BoneData
    {
        public BoneData(int index, string name, BoneData parent)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            Index = index;
            Name = name;
            Parent = parent;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData Parent { get; private set; }
        /// <summary>Position relative to the parent bone.</summary>
        public float X { get; set; }
        public float Y { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Bone : IUpdatable
    {
        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            // Nothing is checked here: a null data fails with NullReferenceException at data.X and
            // a null skeleton is simply kept, whereas Spine's Bone throws ArgumentNullException
            // for either.
            Data = data;
            Skeleton = skeleton;
            Parent = parent;
            x = data.X;
            y = data.Y;
        }

        public BoneData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public Bone Parent { get; private set; }

        /// <summary>Local position, relative to the parent bone.</summary>
        public float x;
        public float y;

        /// <summary>Position in skeleton space, worked out by UpdateWorldTransform.</summary>
        public float worldX;
        public float worldY;

        public void Update()
        {
            UpdateWorldTransform();
        }

        public void UpdateWorldTransform()
        {
            // The world position is only the parent's (or the skeleton's) position plus the local
            // offset; Spine's Bone also applies rotation, scale and shear through its world
            // matrix, which this stub does not have.
            worldX = (Parent != null ? Parent.worldX : Skeleton.X) + x;
            worldY = (Parent != null ? Parent.worldY : Skeleton.Y) + y;
        }

        public override string ToString()
        {
            return Data.Name;
        }
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public List<BoneData> Bones { get; } = new List<BoneData>();
        public List<Animation> Animations { get; } = new List<Animation>();
        public List<EventData> Events { get; } = new List<EventData>();

        public Animation FindAnimation(string animationName)
        {
            // A null name finds nothing and gives null here, in FindBone and FindEvent below and
            // in Skeleton.FindBone, whereas Spine's find methods throw ArgumentNullException for a
            // null name.
            return Animations.Find(a => a.Name == animationName);
        }

        public BoneData FindBone(string boneName)
        {
            return Bones.Find(b => b.Name == boneName);
        }

        public EventData FindEvent(string eventDataName)
        {
            return Events.Find(e => e.Name == eventDataName);
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Bones = new List<Bone>();
            // Parents come before their children in the data, so each parent bone already exists.
            foreach (var boneData in data.Bones)
            {
                Bone parent = boneData.Parent == null ? null : Bones[boneData.Parent.Index];
                Bones.Add(new Bone(boneData, this, parent));
            }
            UpdateWorldTransform();
        }

        public SkeletonData Data { get; private set; }
        public List<Bone> Bones { get; private set; }
        public float X { get; set; }
        public float Y { get; set; }

        public void UpdateWorldTransform()
        {
            foreach (var bone in Bones)
            {
                bone.UpdateWorldTransform();
            }
        }

        public Bone FindBone(string boneName)
        {
            return Bones.Find(b => b.Data.Name == boneName);
        }

        /// <summary>
        /// Fills bonesFound with the bones whose names start with the prefix, in skeleton order.
        /// </summary>
        public void FindBonesWithPrefix(List<Bone> bonesFound, string prefix)
        {
            foreach (var bone in Bones)
            {
                if (bone.Data.Name.StartsWith(prefix, StringComparison.Ordinal))
                {
                    bonesFound.Add(bone);
                }
            }
        }
    }

    public class TrackEntry
    {
        internal float LastTime = -1f;
        internal bool Started;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        /// <summary>Seconds this entry has played, counted from its AnimationStart.</summary>
        public float TrackTime { get; set; }
        /// <summary>For a queued entry, seconds after the previous entry's start at which it begins.</summary>
        public float Delay { get; set; }
        public float TimeScale { get; set; } = 1f;
        public TrackEntry Next { get; internal set; }

        /// <summary>True once the entry has played to the end of its animation at least once.</summary>
        public bool IsComplete => Animation.Duration <= 0f ? Started : TrackTime >= Animation.Duration;

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData ?? throw new ArgumentNullException(nameof(skeletonData));
        }

        public SkeletonData SkeletonData { get; private set; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public AnimationStateData Data { get; private set; }

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate End;
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        public List<TrackEntry> Tracks => _tracks;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, FindOrThrow(animationName), loop);
        }

        /// <summary>
        /// Replaces what the track plays (and anything queued on it) with this animation.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null)
            {
                throw new ArgumentNullException(nameof(animation));
            }
            var current = GetCurrent(trackIndex);
            if (current != null)
            {
                // End is raised at once, and entries queued after the old one are dropped with no
                // event and no mixing; Spine raises Interrupt first and mixes out from the old
                // entry, raising End at once only when that entry was never applied.
                End?.Invoke(current);
            }
            var entry = new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop };
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, FindOrThrow(animationName), loop, delay);
        }

        /// <summary>
        /// Queues the animation after the last entry of the track. A delay of 0 or less starts it
        /// when the previous entry completes (plus the delay).
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null)
            {
                throw new ArgumentNullException(nameof(animation));
            }
            var entry = new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop };
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                entry.Delay = Math.Max(0f, delay);
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.Next != null)
            {
                last = last.Next;
            }
            entry.Delay = delay <= 0f ? Math.Max(0f, last.Animation.Duration + delay) : delay;
            last.Next = entry;
            return entry;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                ClearTrack(i);
            }
        }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null)
            {
                return;
            }
            _tracks[trackIndex] = null;
            End?.Invoke(current);
        }

        /// <summary>
        /// Advances every track by delta seconds, raising the events passed on the way.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                var entry = _tracks[i];
                if (entry == null)
                {
                    continue;
                }
                if (!entry.Started)
                {
                    // The first update plays from the time the entry was given.
                    entry.Started = true;
                    // Start is raised on the entry's first Update here; Spine raises it when the
                    // entry becomes current, during SetAnimation or when a queued entry takes
                    // over.
                    Start?.Invoke(entry);
                    FireEvents(entry, entry.TrackTime, entry.TrackTime, true);
                }
                float previous = entry.TrackTime;
                entry.TrackTime += delta * entry.TimeScale;
                // Event and Complete are raised from Update here; in Spine, Update only advances
                // the tracks, and these events are raised from Apply.
                FireEvents(entry, previous, entry.TrackTime, false);
                FireComplete(entry, previous, entry.TrackTime);

                var next = entry.Next;
                if (next != null && entry.TrackTime >= next.Delay && _tracks[i] == entry)
                {
                    float overflow = entry.TrackTime - next.Delay;
                    End?.Invoke(entry);
                    next.TrackTime = overflow;
                    _tracks[i] = next;
                }
            }
        }

        public bool Apply(Skeleton skeleton)
        {
            // Only world positions are recomputed, and true is always returned; Spine's Apply
            // poses the bones from the animation timelines, leaves world transforms to
            // Skeleton.UpdateWorldTransform, and returns whether any track was applied.
            skeleton?.UpdateWorldTransform();
            return true;
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (_tracks.Count <= trackIndex)
            {
                _tracks.Add(null);
            }
            _tracks[trackIndex] = entry;
        }

        private Animation FindOrThrow(string animationName)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            }
            return animation;
        }

        private void FireEvents(TrackEntry entry, float from, float to, bool inclusiveFrom)
        {
            if (Event == null)
            {
                return;
            }
            float duration = entry.Animation.Duration;
            foreach (var timeline in entry.Animation.Timelines)
            {
                if (!(timeline is EventTimeline events))
                {
                    continue;
                }
                for (int f = 0; f < events.FrameCount; f++)
                {
                    var e = events.Events[f];
                    if (e == null)
                    {
                        continue;
                    }
                    float time = events.Frames[f];
                    if (entry.Loop && duration > 0f)
                    {
                        // Every loop pass that crosses the event's time raises it once.
                        int firstLoop = (int)Math.Floor(from / duration);
                        int lastLoop = (int)Math.Floor(to / duration);
                        for (int loop = firstLoop; loop <= lastLoop; loop++)
                        {
                            float t = loop * duration + time;
                            if ((inclusiveFrom ? t >= from : t > from) && t <= to)
                            {
                                Event(entry, e);
                            }
                        }
                    }
                    else if ((inclusiveFrom ? time >= from : time > from) && time <= to)
                    {
                        Event(entry, e);
                    }
                }
            }
        }

        private void FireComplete(TrackEntry entry, float from, float to)
        {
            float duration = entry.Animation.Duration;
            if (duration <= 0f)
            {
                // A zero-length animation completes on its first update (every update when looping).
                if (entry.Loop || entry.LastTime < 0f)
                {
                    Complete?.Invoke(entry);
                }
            }
            else if (entry.Loop)
            {
                int passes = (int)Math.Floor(to / duration) - (int)Math.Floor(from / duration);
                for (int i = 0; i < passes; i++)
                {
                    Complete?.Invoke(entry);
                }
            }
            else if (from < duration && to >= duration)
            {
                Complete?.Invoke(entry);
            }
            entry.LastTime = to;
        }
    }
}
