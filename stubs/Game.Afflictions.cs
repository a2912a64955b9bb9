// Stand-in for the game's afflictions (Peak.Afflictions): timed effects held by a character's
// CharacterAfflictions, which counts their time up and removes them when it runs out.
using UnityEngine;

namespace Peak.Afflictions
{
    public abstract partial class Affliction
    {
        /// <summary>2 is the sprint of the energy drink (HostClassManager SprintAffliction).</summary>
        public enum AfflictionType { InfiniteStamina, Blind, FasterBoi, DrowsyAffliction, Invincibility, Sunscreen }

        public Character character;
        public float totalTime;
        public float timeElapsed;

        public abstract AfflictionType GetAfflictionType();

        /// <summary>The same type again: only the longer total time is kept, the elapsed time is not reset.</summary>
        public virtual void Stack(Affliction incoming) => totalTime = Mathf.Max(totalTime, incoming.totalTime);

        public virtual void OnApplied() { }
        public virtual void UpdateEffect() { }
        public virtual void OnRemoved() { }

        public static Affliction Create(AfflictionType type, float totalTime)
        {
            Affliction a = type switch
            {
                AfflictionType.InfiniteStamina => new Affliction_InfiniteStamina(),
                AfflictionType.Blind => new Affliction_Blind(),
                AfflictionType.FasterBoi => new Affliction_FasterBoi(),
                AfflictionType.Invincibility => new Affliction_Invincibility(),
                AfflictionType.Sunscreen => new Affliction_Sunscreen(),
                _ => new Affliction_AdjustDrowsyOverTime(),
            };
            a.totalTime = totalTime;
            return a;
        }
    }

    /// <summary>Stamina stays full; when it ends, drowsiness builds up for a while.</summary>
    public partial class Affliction_InfiniteStamina : Affliction
    {
        public float drowsyTime = 10f;

        public override AfflictionType GetAfflictionType() => AfflictionType.InfiniteStamina;

        public override void OnRemoved() =>
            character.refs.afflictions.AddAffliction(Create(AfflictionType.DrowsyAffliction, drowsyTime));
    }

    /// <summary>Drowsy rises by statusPerSecond while it lasts.</summary>
    public partial class Affliction_AdjustDrowsyOverTime : Affliction
    {
        public float statusPerSecond = 0.025f;

        public override AfflictionType GetAfflictionType() => AfflictionType.DrowsyAffliction;

        public override void UpdateEffect() =>
            character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, statusPerSecond * Time.deltaTime);
    }

    /// <summary>The energy drink's sprint; when it ends the character is drowsy.</summary>
    public partial class Affliction_FasterBoi : Affliction
    {
        public float drowsyOnEnd = 0.25f;

        public Affliction_FasterBoi() { totalTime = 11f; }

        public override AfflictionType GetAfflictionType() => AfflictionType.FasterBoi;

        public override void OnApplied() => character.data.isSprinting = true;

        public override void OnRemoved()
        {
            character.data.isSprinting = false;
            character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, drowsyOnEnd);
        }
    }

    public partial class Affliction_Blind : Affliction
    {
        public Affliction_Blind() { totalTime = 10f; }

        public override AfflictionType GetAfflictionType() => AfflictionType.Blind;
        public override void OnApplied() => character.data.isBlind = true;
        public override void OnRemoved() => character.data.isBlind = false;
    }

    /// <summary>No status rises while it lasts (CharacterAfflictions.AddStatus asks).</summary>
    public partial class Affliction_Invincibility : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Invincibility;
    }

    /// <summary>Heat does not rise while it lasts (CharacterAfflictions.AddStatus asks).</summary>
    public partial class Affliction_Sunscreen : Affliction
    {
        public override AfflictionType GetAfflictionType() => AfflictionType.Sunscreen;
    }
}
