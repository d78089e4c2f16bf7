// Stand-in for the game itself: its card catalogue and abilities, the board's resolve routine and
// the cards on it, which hear each trigger sent to the board, playable cards with their trigger
// handlers, the bell (Daus) behaviour, the save file and the seeded random. Animations and
// OnPlayed belong to the renderer and the game, and do nothing here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiskCardGame
{
    public enum Ability
    {
        BoneKing, MoveBeside, SplitStrike, RandomPlayerCreature, AllStrike, DrawRatOnDeath, AddRandomAbility, Reach, Transformer, ActivatedRetaliate
    }

    public enum AbilityMetaCategory
    {
        Part1Modular, Part3Modular
    }

    public enum Trait
    {
        Bellist
    }

    public enum Trigger
    {
        CardGainedSigil, ResolveOnBoard, OtherCardResolve
    }

    public enum SpecialTriggeredAbility
    {
        Daus
    }

    public class CardInfo
    {
        public string name;
        public int cost;
        public int bonesCost;
        public int baseAttack;
        public int baseHealth;
        public List<Ability> abilities = new List<Ability>();
        public List<Trait> traits = new List<Trait>();
        public List<SpecialTriggeredAbility> specialAbilities = new List<SpecialTriggeredAbility>();
        public List<CardModificationInfo> Mods = new List<CardModificationInfo>();

        public List<Ability> Abilities => abilities.Concat(Mods.SelectMany(m => m.abilities)).ToList();
    }

    public static class CardLoader
    {
        // The base game's cards that the plug-in changes, at their default stats and with no sigils.
        public static readonly List<CardInfo> AllData = new[]
        {
            "Kingfisher", "Lammergeier", "Magpie", "Raven", "Sparrow", "Vulture", "Alpha", "Bloodhound", "Coyote",
            "DireWolfCub", "Wolf", "JerseyDevil", "Elk", "Snelk", "Pronghorn", "RedHart", "Bull", "AntQueen", "Beehive",
            "Cockroach", "Maggots", "MantisGod", "Lice", "Amalgam", "Amoeba", "BaitBucket", "Bat", "Cat", "DausBell",
            "Kraken", "Shark", "SquidMirror", "MudTurtle", "Raccoon", "Otter", "Skunk", "Stoat", "Wolverine", "Adder",
            "Bullfrog", "Rattler", "Snapper", "TrapFrog", "Beaver", "Porcupine", "RatKing"
        }.Select(name => new CardInfo { name = name }).ToList();
    }

    public class AbilityInfo
    {
        public Ability ability;
        public bool canStack;
        public int powerLevel;
        public List<AbilityMetaCategory> metaCategories = new List<AbilityMetaCategory> { AbilityMetaCategory.Part1Modular };
    }

    public static class AbilitiesUtil
    {
        // One ability info per ability, every one of them learned.
        public static readonly List<AbilityInfo> AllData = Enum.GetValues<Ability>().Select(a => new AbilityInfo { ability = a }).ToList();

        public static List<Ability> GetLearnedAbilities(bool opponentUsable, int minPower, int maxPower, AbilityMetaCategory categoryCriteria)
        {
            return AllData.Where(info => info.metaCategories.Contains(categoryCriteria) && info.powerLevel >= minPower && info.powerLevel <= maxPower)
                .Select(info => info.ability).ToList();
        }
    }

    public static class SeededRandom
    {
        public static int Range(int min, int max, int seed)
        {
            return new System.Random(seed).Next(min, max);
        }
    }

    public class SaveFile
    {
        public int randomSeed;
        public bool IsPart1 = true;

        public int GetCurrentRandomSeed()
        {
            return randomSeed;
        }
    }

    public static class SaveManager
    {
        public static SaveFile SaveFile = new SaveFile();
    }

    public class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
    {
        public static T Instance { get; } = new T();
    }

    public class GlobalTriggerHandler : Singleton<GlobalTriggerHandler>
    {
        public int NumTriggersThisBattle;

        public IEnumerator TriggerCardsOnBoard(Trigger trigger, bool triggerFacingDown, params object[] otherArgs)
        {
            NumTriggersThisBattle++;
            foreach (PlayableCard card in Singleton<BoardManager>.Instance.CardsOnBoard.ToList())
            {
                yield return card.TriggerHandler.OnTrigger(trigger, otherArgs);
            }
        }
    }

    public class TurnManager : Singleton<TurnManager>
    {
        public bool IsPlayerTurn { get; set; }
    }

    public class CardSlot
    {
        public PlayableCard Card;
    }

    public class BoardManager : Singleton<BoardManager>
    {
        public List<CardInfo> playerCardsPlayedThisRound = new List<CardInfo>();
        public List<PlayableCard> CardsOnBoard = new List<PlayableCard>();

        public IEnumerator ResolveCardOnBoard(PlayableCard card, CardSlot slot, float tweenLength, Action landOnBoardCallback, bool resolveTriggers)
        {
            yield return AssignCardToSlot(card, slot, tweenLength, landOnBoardCallback, resolveTriggers);
            if (resolveTriggers)
            {
                yield return card.TriggerHandler.OnTrigger(Trigger.ResolveOnBoard);
                yield return Singleton<GlobalTriggerHandler>.Instance.TriggerCardsOnBoard(Trigger.OtherCardResolve, false, card);
            }
            if (Singleton<TurnManager>.Instance.IsPlayerTurn)
            {
                playerCardsPlayedThisRound.Add(card.Info);
            }
        }

        public IEnumerator AssignCardToSlot(PlayableCard card, CardSlot slot, float transitionDuration, Action tweenCompleteCallback, bool resolveTriggers)
        {
            slot.Card = card;
            if (!CardsOnBoard.Contains(card))
            {
                CardsOnBoard.Add(card);
            }
            tweenCompleteCallback?.Invoke();
            yield break;
        }
    }

    public class CardModificationInfo
    {
        public List<Ability> abilities = new List<Ability>();
        public bool fromTotem;
        public bool fromCardMerge;

        public CardModificationInfo(Ability ability)
        {
            abilities.Add(ability);
        }

        public bool HasAbility(Ability ability)
        {
            return abilities.Contains(ability);
        }
    }

    public class TriggerReceiver : MonoBehaviour
    {
        public PlayableCard PlayableCard;

        public virtual bool RespondsToTrigger(Trigger trigger, object[] otherArgs)
        {
            return false;
        }

        public virtual IEnumerator OnTrigger(Trigger trigger, object[] otherArgs)
        {
            yield break;
        }
    }

    public class Daus : TriggerReceiver
    {
        // The chime rule: a bell answers when a card with the Bellist trait is struck.
        public bool RespondsToOtherCardDealtDamage(PlayableCard attacker, int amount, PlayableCard target)
        {
            return target.HasTrait(Trait.Bellist);
        }
    }

    public class CardTriggerHandler
    {
        public List<TriggerReceiver> receivers = new List<TriggerReceiver>();

        public bool RespondsToTrigger(Trigger trigger, params object[] otherArgs)
        {
            return receivers.Any(r => r.RespondsToTrigger(trigger, otherArgs));
        }

        public IEnumerator OnTrigger(Trigger trigger, params object[] otherArgs)
        {
            foreach (TriggerReceiver receiver in receivers.Where(r => r.RespondsToTrigger(trigger, otherArgs)))
            {
                yield return receiver.OnTrigger(trigger, otherArgs);
            }
        }
    }

    public class CardAnimationController
    {
        public void PlayLandOnBoardEffects()
        {
        }

        public void PlayTransformAnimation()
        {
        }
    }

    public class PlayableCardStatus
    {
        public List<Ability> hiddenAbilities = new List<Ability>();
    }

    public class PlayableCard : MonoBehaviour
    {
        public CardInfo Info;
        public bool OpponentCard;
        public bool Dead;
        public CardAnimationController Anim = new CardAnimationController();
        public CardTriggerHandler TriggerHandler = new CardTriggerHandler();
        public PlayableCardStatus Status = new PlayableCardStatus();
        public List<CardModificationInfo> TemporaryMods = new List<CardModificationInfo>();

        /// <summary>
        /// Attack and Health are read straight from the card info here, while the game's
        /// PlayableCard also adds the card's modifications and buffs.
        /// </summary>
        public int Attack => Info.baseAttack;
        public int Health => Info.baseHealth;

        public bool HasAbility(Ability ability)
        {
            return Info.Abilities.Contains(ability) || TemporaryMods.Any(m => m.HasAbility(ability));
        }

        public bool HasTrait(Trait trait)
        {
            return Info.traits.Contains(trait);
        }

        public bool IsPlayerCard()
        {
            return !OpponentCard;
        }

        public void OnPlayed()
        {
        }

        public bool LacksSpecialAbility(SpecialTriggeredAbility ability)
        {
            return !Info.specialAbilities.Contains(ability) && !TriggerHandler.receivers.Any(r => r.GetType().Name == ability.ToString());
        }

        public void AddPermanentBehaviour<T>() where T : TriggerReceiver, new()
        {
            // The receiver is made with new and kept only in the handler's list, whereas Unity
            // creates a behaviour by adding it as a component to a game object.
            TriggerHandler.receivers.Add(new T { PlayableCard = this });
        }

        public void AddTemporaryMod(CardModificationInfo mod)
        {
            TemporaryMods.Add(mod);
        }
    }
}
