/*
 * Keeps a singleton that owns the active spells, the spell slots and the inspector-tuned
 * parameters for each spell. MakeCast builds a spell object and links it into the rootSpell list,
 * and Update advances that list each frame and counts down the slot timeouts. Symbol strings from
 * CastDescribe entries map input sequences to spell ids through FindMagic and ValidateSymbolChain.
 * PrepareToWork fills slot powers from UpgradeService, and DropSpell later picks a ready slot at
 * random and puts cooldowns on it and on the others.
 */
using UnityEngine;
using System;

public class MagicManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so instance is null before any Awake has run; if two managers exist, the one
    /// that wakes last wins.
    /// </summary>
    static private MagicManager _singleton = null;
    static public MagicManager instance { get { return _singleton; } }

    public MagicManager.SpellThunderParams thunderParams;
    public MagicManager.SpellLightingParams lightingParams;
    public MagicManager.SpellFreezeParams freezeParams;
    public MagicManager.SpellTimeslowParams timeslowParams;
    public IceRockParams iceRockParams;

    /// <summary>
    /// Slot powers are filled in PrepareToWork from the upgrade items "ma", "mb" and "mc" for
    /// indices 0, 1 and 2.
    /// </summary>
    public MagicManager.SpellSlot[] spellSlots = new MagicManager.SpellSlot[3];
    public float manaReduceSpeed = 4;
    public float magicModeTimescale = 0.02f;

    public MagicManager.MagicDrop magicDrop = new MagicManager.MagicDrop();

    public MagicManager.CastDescribe[] magic = null;

    public Mesh unusedSpellMesh;
    public Material unusedSpellMaterial;
    public Material spellMaterial;

    /// <summary>
    /// Head of a singly linked list of running spells, chained through BaseSpell.next; null means
    /// no spell is active.
    /// </summary>
    BaseSpell rootSpell = null;

    void Awake()
    {
        _singleton = this;
        rootSpell = null;
    }

    void Start()
    {

    }

    public void PrepareToWork()
    {
        // Runs only when a StoreScreen instance exists and slots are assigned. Resetting each
        // timeout to 0 makes the slot ready at once for DropSpell.
        if ((StoreScreen.instance != null) && (spellSlots != null))
        {
            // Each quantity is read even when the slot array is shorter; the Length checks keep
            // the writes inside the array.
            int power = UpgradeService.instance.GetItemQuantity("ma");

            if (spellSlots.Length > 0)
            {
                spellSlots[0].power = power;
                spellSlots[0].timeout = 0.0f;
            }

            power = UpgradeService.instance.GetItemQuantity("mb");
            if (spellSlots.Length > 1)
            {
                spellSlots[1].power = power;
                spellSlots[1].timeout = 0.0f;
            }

            power = UpgradeService.instance.GetItemQuantity("mc");
            if (spellSlots.Length > 2)
            {
                spellSlots[2].power = power;
                spellSlots[2].timeout = 0.0f;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The head is passed by ref so the call can replace it as spells are removed.
        if (rootSpell != null)
            BaseSpell.UpdateList(ref rootSpell);

        // SpellSlot is a class, so writing s.timeout inside foreach changes the stored slot. Slots
        // with power below 1 are skipped, and timeouts count down in scaled Time.deltaTime and are
        // clamped at 0.
        foreach (MagicManager.SpellSlot s in spellSlots)
        {
            if (s.power >= 1)
            {
                if (s.timeout > 0.0f)
                {
                    s.timeout -= Time.deltaTime;
                    if (s.timeout <= 0.0f)
                        s.timeout = 0.0f;
                }
            }
        }

        // Pressing K casts thunder through the one-argument overload, which uses power 3.
        if (Input.GetKeyDown(KeyCode.K))
        {
            MakeCast(MagicManager.eSpell.thunder);
        }
    }

    //==============================
    public enum eSpell
    {
        /// <summary>
        /// heal is explicitly 1, and the members after it take 2 to 5 in order; CreateFlyIcon
        /// passes these numbers on as ints.
        /// </summary>
        none = 0,
        heal = 1,
        thunder,
        freeze,
        lighting,
        timeslow
    };

    public class SpellParameters
    {
        public SpellParameters()
        {

        }
    }

    [Serializable]
    public class SpellThunderParams : MagicManager.SpellParameters
    {
        public float thunderSpeed = 8500;                //Скорость перемещения штормовой стены
        public float thunderDelay = 0.25f;               //Задержка перед началом движения стены
        public float startDistance = 400.0f;             //Начальная дистанция от игрока, на которой стоит стена
        public CameraShaker.ShakeDescribe camShake;      //Параметры тряски камеры

        public SpellThunderParams()
            : base()
        {

        }
    }

    [Serializable]
    public class SpellLightingParams : MagicManager.SpellParameters
    {
        public EffectManager.FxDescribe fx;

        public int loCount = 1;                         //Эффект лайтинга для уровня 1
        public int medCount = 3;                        //Эффект лайтинга для уровня 2
        public int hiCount = 5;                         //Эффект лайтинга для уровня 3
        public float delay = 0.1f;                      //Задержка перед ударами
        public float fxTimeout = 0.6f;                  //Таймаут до исчезновения фх
        public float damage = 10;                       //Дамаг
        public GameStats.eKillType killType = GameStats.eKillType.spell;   //Тип убийства

        public SpellLightingParams()
            : base()
        {

        }
    }

    [Serializable]
    public class SpellFreezeParams : MagicManager.SpellParameters
    {
        public float wallSpeed = 4000.0f;           //Скорость перемещения штормовой стены
        public float wallDelay = 0.1f;              //Задержка перед началом движения стены
        public float startDistance = 500.0f;        //Начальная дистанция от игрока, на которой стоит стена
        public float iceTimeout = 3.0f;             //Время жизни замерзших врагов

        public SpellFreezeParams()
            : base()
        {

        }
    };


    /// <summary>
    /// Both timeouts are in real seconds, since TimeslowSpell counts them with Timer.RealDelta:
    /// spellTimeout limits the wait for a kill, and afterKillTimeout runs once a kill happens.
    /// </summary>
    [Serializable]
    public class SpellTimeslowParams : MagicManager.SpellParameters
    {
        public float spellTimeout = 6;      // Время действия заклинания
        public float afterKillTimeout = 3;      // Таймаут после убийства

        public SpellTimeslowParams()
            : base()
        {

        }
    }

    [Serializable]
    public class CastDescribe
    {
        public MagicManager.eSpell castId;
        public string castName = "magic name";
        public string symbolSequence = "symbol+symbol";
    }

    [Serializable]
    public class SpellSlot
    {
        public int power = 0;
        public MagicManager.eSpell spell;

        /// <summary>
        /// Marked NonSerialized, so the countdown is runtime state only and starts at 0.
        /// </summary>
        [System.NonSerialized]
        public float timeout = 0;
    }

    [Serializable]
    public class MagicDrop
    {
        public Animation prefabFreeze;
        public Animation prefabLighting;
        public Animation prefabThunder;
        public Animation prefabTimeslow;

        public Material freezeMat;
        public Material lightningMat;
        public Material thunderMat;
        public Material timeslowMat;

        /// <summary>
        /// Random ranges that DropSpell uses: the extra time added to a dropped slot, and the
        /// cooldown given to the other slots.
        /// </summary>
        public RangeValue magicDropRandTimeout = new RangeValue(5, 10);
        public RangeValue magicDropNextCooldown = new RangeValue(8, 16);

        public Vector2 flyIconSize = Vector2.one * 128;

        /// <summary>
        /// Returns null for none and heal, which have no case.
        /// </summary>
        public Animation GetPrefab(MagicManager.eSpell spellId)
        {
            Animation prefab = null;

            switch (spellId)
            {
                case MagicManager.eSpell.freeze:
                    prefab = prefabFreeze;
                    break;
                case MagicManager.eSpell.lighting:
                    prefab = prefabLighting;
                    break;
                case MagicManager.eSpell.thunder:
                    prefab = prefabThunder;
                    break;
                case MagicManager.eSpell.timeslow:
                    prefab = prefabTimeslow;
                    break;
            }

            return prefab;
        }

        public Material GetMaterial(MagicManager.eSpell spellId)
        {
            Material mat = null;

            switch (spellId)
            {
                case MagicManager.eSpell.freeze:
                    mat = freezeMat;
                    break;
                case MagicManager.eSpell.lighting:
                    mat = lightningMat;
                    break;
                case MagicManager.eSpell.thunder:
                    mat = thunderMat;
                    break;
                case MagicManager.eSpell.timeslow:
                    mat = timeslowMat;
                    break;
            }

            return mat;
        }

        public void CreateFlyIcon(BaseBonus bonus, MagicManager.eSpell spellId)
        {
            // When magicLine is missing, the icon flies to Vector3.zero and gets a null callback.
            if (bonus == null)
                return;
            Vector3 targetSceernPos = GuiManager.instance.magicLine == null ? Vector3.zero : GuiManager.instance.magicLine.GetSpellPos(spellId);
            FlyIcon.CreateInstance(ExorcCamera.instance.refDefaultCamera, bonus.transform.position, bonus.radius, targetSceernPos, flyIconSize, GetMaterial(spellId), GuiManager.instance.magicLine == null ? null : GuiManager.instance.magicLine.magicBonusAdd, (int)spellId);
        }
    };

    public void MakeCast(MagicManager.eSpell cast)
    {
        this.MakeCast(cast, 3);
    }

    public void MakeCast(MagicManager.eSpell cast, int power)
    {
        // A power below 1 does nothing, not even recording the use in GameStats.
        if (power < 1)
        {
            return;
        }
        // heal spawns a life bonus directly and adds no spell to the list. none matches no case,
        // but UseMagic still runs for it.
        switch (cast)
        {
            case MagicManager.eSpell.heal:
                BonusManager.instance.SpawnBonus(BaseBonus.eBonus.life, 5, 0.0f, null, 1.0f);
                break;
            case MagicManager.eSpell.thunder:
                ThunderSpell thunder = new ThunderSpell(power);
                thunder.AddToList(ref rootSpell);
                break;
            case MagicManager.eSpell.freeze:
                FreezeSpell freeze = new FreezeSpell(power);
                freeze.AddToList(ref rootSpell);
                break;
            case MagicManager.eSpell.lighting:
                LightingSpell light = new LightingSpell(power);
                light.AddToList(ref rootSpell);
                break;
            case MagicManager.eSpell.timeslow:
                TimeslowSpell tm = new TimeslowSpell(power);
                tm.AddToList(ref rootSpell);
                break;
        }
        GameStats.instance.UseMagic(cast);
    }

    public bool IsSpellDuration()
    {
        return this.rootSpell != null;
    }

    /// <summary>
    /// Walks the list through next and asks each spell with IsId. TimeslowSpell answers for freeze,
    /// so an active time-slow also counts here.
    /// </summary>
    public bool IsSpellDuration(MagicManager.eSpell spellId)
    {
        BaseSpell spell = this.rootSpell;
        while (spell != null)
        {
            if (spell.IsId(spellId))
            {
                return true;
            }
            spell = spell.next;
        }
        return false;
    }

    /// <summary>
    /// Needs an exact string match; the first matching entry wins, and none is returned when magic
    /// is null or nothing matches.
    /// </summary>
    public MagicManager.eSpell FindMagic(string sequence)
    {
        if (magic == null)
        {
            return MagicManager.eSpell.none;
        }
        for (int i = 0; i < magic.Length; i++)
        {
            if (magic[i].symbolSequence == sequence)
            {
                return magic[i].castId;
            }
        }
        return MagicManager.eSpell.none;
    }

    /// <summary>
    /// Returns the first entry with a matching id, or null if there is none.
    /// </summary>
    public MagicManager.CastDescribe GetSpellById(MagicManager.eSpell spellId)
    {
        for (int i = 0; i < this.magic.Length; i++)
        {
            MagicManager.CastDescribe castDescribe = this.magic[i];
            if (castDescribe.castId == spellId)
            {
                return castDescribe;
            }
        }
        return null;
    }

    public MagicManager.CastDescribe GetSpellByName(string spellName)
    {
        for (int i = 0; i < this.magic.Length; i++)
        {
            MagicManager.CastDescribe castDescribe = this.magic[i];
            // string.Compare with two strings is case-sensitive and culture-sensitive; the first
            // equal name wins.
            if (string.Compare(castDescribe.castName, spellName) == 0)
            {
                return castDescribe;
            }
        }
        return null;
    }

    /// <summary>
    /// True when symbolChain is a prefix of the sequence of a spell held by a slot with power of at
    /// least 1. For example, "x+y" passes against "x+y+z", but "x+y+z+w" does not.
    /// </summary>
    public bool ValidateSymbolChain(string symbolChain)
    {
        if (symbolChain == null || symbolChain.Length == 0)
        {
            return false;
        }
        for (int i = 0; i < this.spellSlots.Length; i++)
        {
            MagicManager.SpellSlot spellSlot = this.spellSlots[i];
            if (spellSlot.spell != MagicManager.eSpell.none && spellSlot.power >= 1)
            {
                MagicManager.CastDescribe spellById = this.GetSpellById(spellSlot.spell);
                if (spellById != null)
                {
                    // The length check rejects a chain longer than the sequence before the prefix
                    // compare of symbolChain.Length characters.
                    if (spellById.symbolSequence != null && spellById.symbolSequence.Length >= symbolChain.Length && string.Compare(symbolChain, 0, spellById.symbolSequence, 0, symbolChain.Length) == 0)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Magic is blocked while any spell answering to freeze is in the list, and that includes
    /// TimeslowSpell.
    /// </summary>
    public bool CanUseMagic()
    {
        return !this.IsSpellDuration(MagicManager.eSpell.freeze);
    }

    public bool HaveMagicDrop()
    {
        // Always false.
        return false;
    }

    /// <summary>
    /// Chooses in two passes. The first counts ready slots (power at least 1 and timeout at or
    /// below 0). The second decrements a random index at each ready slot and picks the slot where
    /// it drops below 0. Example: with slots 0 and 2 ready, readyCount is 2, and a pick of 1 gives
    /// 0 after slot 0 and -1 at slot 2, so slot 2 is chosen.
    /// </summary>
    public MagicManager.eSpell DropSpell()
    {
        int readyCount = 0;
        for (int i = 0; i < this.spellSlots.Length; i++)
        {
            MagicManager.SpellSlot spellSlot = this.spellSlots[i];
            if (spellSlot.power >= 1)
            {
                if (spellSlot.timeout <= 0.0f)
                {
                    readyCount++;
                }
            }
        }
        if (readyCount > 0)
        {
            int pickIndex = UnityEngine.Random.Range(0, readyCount);
            for (int i = 0; i < this.spellSlots.Length; i++)
            {
                MagicManager.SpellSlot spellSlot = this.spellSlots[i];
                if (spellSlot.power >= 1)
                {
                    if (spellSlot.timeout <= 0.0f)
                    {
                        pickIndex--;
                    }
                    if (pickIndex < 0)
                    {
                        // The base time comes from magicDropTimeout at power minus 1, clamped to
                        // the last entry. For example, power 5 with a 3-entry table uses index 2.
                        // A random extra time from magicDropRandTimeout, 5 to 10 by default, is
                        // then added.
                        spellSlot.timeout = UpgradeService.instance.magicDropTimeout[Mathf.Min(spellSlot.power - 1, UpgradeService.instance.magicDropTimeout.Length - 1)];
                        spellSlot.timeout += this.magicDrop.magicDropRandTimeout.GetRandom();
                        // Every other slot, powered or not, whose timeout is 5 or less gets a
                        // fresh cooldown, 8 to 16 by default, so no drop follows right away;
                        // longer timeouts are kept.
                        for (int j = 0; j < this.spellSlots.Length; j++)
                        {
                            if (j != i)
                            {
                                MagicManager.SpellSlot otherSlot = this.spellSlots[j];
                                if (otherSlot.timeout <= 5.0f)
                                {
                                    otherSlot.timeout = this.magicDrop.magicDropNextCooldown.GetRandom();
                                }
                            }
                        }
                        return spellSlot.spell;
                    }
                }
            }
        }
        // Returned when no slot is ready.
        return MagicManager.eSpell.none;
    }
}
