/*
 * Changes Inscryption's base game cards and card placement as a BepInEx plugin. On Awake it
 * applies Harmony patches, then finds every declared method whose name starts with change_card and
 * calls it. Each of those methods looks up one base game CardInfo by its internal name and
 * overwrites its blood cost, bones cost, attack, health or ability list. Two postfixes on
 * BoardManager.ResolveCardOnBoard swap in their own placement coroutine for cards with certain
 * sigils and otherwise pass on the coroutine they received. A third postfix changes when the Daus
 * behaviour answers that another card was dealt damage.
 */
using BepInEx;
using DiskCardGame;
using HarmonyLib;
using InscryptionAPI.Card;
using Sirenix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Act1Revamp
{
    /// <summary>
    /// BepInEx loads the plugin under these constants, and the hard dependency stops it from
    /// loading unless the Inscryption API plugin is present.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("cyantist.inscryption.api", BepInDependency.DependencyFlags.HardDependency)]
    
    public class Act1Revamp : BaseUnityPlugin
    {
        /// <summary>
        /// The loader reads these through the BepInPlugin attribute above.
        /// </summary>
        public const string PluginGuid = "ralvivex.inscryption.actirevamp";
        private const string PluginName = "Act1Revamp";
        private const string PluginVersion = "1.0.0";

        /// <summary>
        /// Sets blood cost to 0 and bones cost to 2. Awake calls this by reflection, so any new
        /// method of this kind must keep the change_card prefix and take no parameters, because it
        /// is invoked with a null argument list.
        /// </summary>
        private void change_card_Kingfisher() // Rebalanced stats for Kingfisher
        {
            // The lookup uses the card's internal name, which can differ from the name in the
            // method.
            CardInfo kingfisher = CardManager.BaseGameCards.CardByName("Kingfisher");
            kingfisher.cost = 0;
            kingfisher.bonesCost = 2;
        }
        private void change_card_Lammergeier() // Rebalanced stats for Lammergeier
        {
            CardInfo lammergeier = CardManager.BaseGameCards.CardByName("Lammergeier");
            lammergeier.cost = 2;
        }
        private void change_card_Magpie() // Rebalanced stats for Magpie
        {
            CardInfo magpie = CardManager.BaseGameCards.CardByName("Magpie");
            magpie.baseAttack = 2;
        }
        private void change_card_Raven() // Rebalanced stats for Raven
        {
            CardInfo raven = CardManager.BaseGameCards.CardByName("Raven");
            raven.baseHealth = 4;
        }

        private void change_card_Sparrow() // Rebalanced stats for Sparrow
        {
            CardInfo sparrow = CardManager.BaseGameCards.CardByName("Sparrow");
            sparrow.baseHealth = 3;
        }

        private void change_card_TurkeyVulture() // Rebalanced stats for TurkeyVulture
        {
            // The method is named for the turkey vulture, but the lookup is by "Vulture". Cost
            // moves from bones to 2 blood.
            CardInfo vulture = CardManager.BaseGameCards.CardByName("Vulture");
            vulture.cost = 2;
            vulture.bonesCost = 0;
        }

        private void change_card_Alpha() // Rebalanced stats for Alpha
        {
            CardInfo alpha = CardManager.BaseGameCards.CardByName("Alpha");
            // Clearing bonesCost alongside setting cost makes the card cost blood only.
            alpha.cost = 2;
            alpha.bonesCost = 0;
            alpha.baseAttack = 2;
        }

        private void change_card_Bloodhound() // Rebalanced stats for Bloodhound
        {
            CardInfo bloodhound = CardManager.BaseGameCards.CardByName("Bloodhound");
            bloodhound.baseHealth = 4;
        }

        private void change_card_Coyote() // Rebalanced stats for Coyote
        {
            CardInfo coyote = CardManager.BaseGameCards.CardByName("Coyote");
            coyote.cost = 1;
            coyote.bonesCost = 0;
        }

        private void change_card_DireWolfCub() // Rebalanced stats for DireWolfCub
        {
            CardInfo cub = CardManager.BaseGameCards.CardByName("DireWolfCub");
            cub.baseHealth = 2;
        }

        private void change_card_Wolf() // Rebalanced stats for Wolf
        {
            CardInfo wolf = CardManager.BaseGameCards.CardByName("Wolf");
            wolf.baseHealth = 3;
        }

        private void change_card_Child13() // Rebalanced stats for Child13
        {
            CardInfo child = CardManager.BaseGameCards.CardByName("JerseyDevil");
            child.baseHealth = 2;
        }

        private void change_card_Elk() // Rebalanced stats for Elk
        {
            CardInfo elk = CardManager.BaseGameCards.CardByName("Elk");
            elk.baseAttack = 1;
            // Add appends to the existing ability list, so the card keeps its original sigils and
            // gains BoneKing.
            elk.abilities.Add(Ability.BoneKing);
        }

        private void change_card_LongElk() // Rebalanced stats for LongElk
        {
            // Looked up by "Snelk". It becomes a 1-blood card with 3 health.
            CardInfo longelk = CardManager.BaseGameCards.CardByName("Snelk");
            longelk.cost = 1;
            longelk.bonesCost = 0;
            longelk.baseHealth = 3;
        }

        private void change_card_Pronghorn() // Rebalanced stats for Pronghorn
        {
            CardInfo pronghorn = CardManager.BaseGameCards.CardByName("Pronghorn");
            // Remove returns false and leaves the list unchanged if MoveBeside is absent.
            // SplitStrike is then appended either way.
            pronghorn.abilities?.Remove(Ability.MoveBeside);
            pronghorn.abilities.Add(Ability.SplitStrike);
        }

        private void change_card_RedHart() // Rebalanced stats for RedHart
        {
            CardInfo redhart = CardManager.BaseGameCards.CardByName("RedHart");
            redhart.baseAttack = 1;
        }

        private void change_card_WildBull() // Rebalanced stats for WildBull
        {
            CardInfo bullwild = CardManager.BaseGameCards.CardByName("Bull");
            bullwild.cost = 1;
            bullwild.baseAttack = 2;
            bullwild.baseHealth = 1;
        }

        private void change_card_AntQueen() // Rebalanced stats for AntQueen
        {
            CardInfo queen = CardManager.BaseGameCards.CardByName("AntQueen");
            queen.baseAttack = 1;
        }

        private void change_card_Beehive() // Rebalanced stats for Beehive
        {
            CardInfo bee = CardManager.BaseGameCards.CardByName("Beehive");
            bee.baseHealth = 3;
        }

        private void change_card_Cockroach() // Rebalanced stats for Cockroach
        {
            CardInfo cockroach = CardManager.BaseGameCards.CardByName("Cockroach");
            cockroach.cost = 1;
            cockroach.bonesCost = 0;
        }

        private void change_card_CorpseMaggots() // Rebalanced stats for CorpseMaggots
        {
            CardInfo maggots = CardManager.BaseGameCards.CardByName("Maggots");
            maggots.cost = 2;
            maggots.bonesCost = 0;
            maggots.baseAttack = 2;
        }

        private void change_card_MantisGod() // Rebalanced stats for MantisGod
        {
            CardInfo mantis = CardManager.BaseGameCards.CardByName("MantisGod");
            mantis.baseHealth = 2;
        }

        private void change_card_PeltLice() // Rebalanced stats for PeltLice
        {
            CardInfo lice = CardManager.BaseGameCards.CardByName("Lice");
            lice.baseAttack = 2;
            lice.baseHealth = 2;
        }

        private void change_card_Amalgam() // ReDesigned Amalgam
        {
            // canStack is set on the single AbilityInfo held by BaseGameAbilities, so it applies
            // to every card carrying AddRandomAbility, not just Amalgam.
            AbilityManager.BaseGameAbilities.AbilityByID(Ability.AddRandomAbility).Info.canStack = true;
            CardInfo amalgam = CardManager.BaseGameCards.CardByName("Amalgam");
            // Two copies are added. RandomResolve loops once per AddRandomAbility entry, so
            // Amalgam rolls two random sigils when it is played.
            amalgam.abilities.Add(Ability.AddRandomAbility);
            amalgam.abilities.Add(Ability.AddRandomAbility);
        }

        private void change_card_Amoeba() // ReBalanced Amoeba
        {
            CardInfo amoeba = CardManager.BaseGameCards.CardByName("Amoeba");
            amoeba.baseHealth = 3;
        }

        private void change_card_BaitBucket() // ReDesigned Bait Bucket
        {
            CardInfo bucket = CardManager.BaseGameCards.CardByName("BaitBucket");
            // Reach and Transformer are appended to whatever the bucket already has.
            bucket.abilities.Add(Ability.Reach);
            bucket.abilities.Add(Ability.Transformer);
        }

        private void change_card_Bat() // ReBalanced Bat
        {
            CardInfo bat = CardManager.BaseGameCards.CardByName("Bat");
            bat.cost = 1;
            bat.bonesCost = 0;
        }

        private void change_card_Cat() // ReBalanced Cat
        {
            CardInfo cat = CardManager.BaseGameCards.CardByName("Cat");
            cat.baseHealth = 2;
        }

        private void change_card_Chime() // ReDesigned Chime
        {
            // Looked up by "DausBell". It gains Transformer.
            CardInfo chimes = CardManager.BaseGameCards.CardByName("DausBell");
            chimes.abilities.Add(Ability.Transformer);
        }

        private void change_card_GreatKraken() // ReBalanced Kraken
        {
            CardInfo kraken = CardManager.BaseGameCards.CardByName("Kraken");
            kraken.baseAttack = 2;
        }

        private void change_card_GreatWhite() // ReBalanced Great White Shark
        {
            CardInfo shark = CardManager.BaseGameCards.CardByName("Shark");
            shark.cost = 2;
            shark.baseAttack = 3;
        }

        private void change_card_MirrorTentacle() // ReBalanced Tentacle
        {
            // Looked up by "SquidMirror". Attack and health are set to fixed values of 1 and 2.
            CardInfo tentacle = CardManager.BaseGameCards.CardByName("SquidMirror");
            tentacle.baseAttack = 1;
            tentacle.baseHealth = 2;

        }

        private void change_card_MudTurtle() // ReBalanced Mud Turtle
        {
            CardInfo turtle = CardManager.BaseGameCards.CardByName("MudTurtle");
            turtle.baseHealth = 3;
        }

        private void change_card_Raccoon() // ReBalanced Raccoon
        {
            CardInfo raccoon = CardManager.BaseGameCards.CardByName("Raccoon");
            raccoon.baseHealth = 2;

        }

        private void change_card_RiverOtter() // ReBalanced Otter
        {
            CardInfo otter = CardManager.BaseGameCards.CardByName("Otter");
            // Like the Kingfisher change, this turns a blood cost into 2 bones.
            otter.cost = 0;
            otter.bonesCost = 2;
        }

        private void change_card_Skunk() // ReBalanced Skunk
        {
            CardInfo skunk = CardManager.BaseGameCards.CardByName("Skunk");
            skunk.baseAttack = 1;
            skunk.baseHealth = 2;
        }

        private void change_card_Stoat() // ReBalanced Stoat
        {
            CardInfo stoat = CardManager.BaseGameCards.CardByName("Stoat");
            stoat.baseHealth = 3;

        }

        private void change_card_Wolverine() // ReBalanced Wolverine
        {
            CardInfo wolver = CardManager.BaseGameCards.CardByName("Wolverine");
            wolver.cost = 2;
            wolver.bonesCost = 0;
            wolver.baseAttack = 2;
        }

        private void change_card_Adder() // ReBalanced Adder
        {
            CardInfo adder = CardManager.BaseGameCards.CardByName("Adder");
            adder.baseHealth = 3;
        }

        private void change_card_Bullfrog() // ReBalanced Bullfrog
        {
            CardInfo bullfrog = CardManager.BaseGameCards.CardByName("Bullfrog");
            bullfrog.baseHealth = 3;
        }

        private void change_card_Rattler() // ReBalanced Rattler
        {

            CardInfo rattler = CardManager.BaseGameCards.CardByName("Rattler");
            rattler.cost = 2;
            rattler.bonesCost = 0;
            // AllStrike is appended after the cost switches to 2 blood.
            rattler.abilities.Add(Ability.AllStrike);
        }

        private void change_card_RiverSnapper() // ReBalanced Snapper
        {
            CardInfo snapper = CardManager.BaseGameCards.CardByName("Snapper");
            snapper.baseAttack = 2;
            snapper.baseHealth = 5;
        }

        private void change_card_StrangeFrog() // ReBalanced Strange Frog
        {
            CardInfo frog = CardManager.BaseGameCards.CardByName("TrapFrog");
            frog.baseHealth = 3;
        }

        private void change_card_Beaver() // ReBalanced Beaver
        {
            CardInfo beaver = CardManager.BaseGameCards.CardByName("Beaver");
            beaver.baseAttack = 2;
            beaver.baseHealth = 2;
        }

        private void change_card_Porcupine() // ReBalanced Porcupine
        {
            CardInfo porc = CardManager.BaseGameCards.CardByName("Porcupine");
            porc.baseHealth = 3;
        }
        private void change_card_RatKing() // ReBalanced Rat King
        {
            CardInfo ratking = CardManager.BaseGameCards.CardByName("RatKing");
            // RandomPlayerCreature is removed if present, and two sigils are appended.
            ratking.abilities?.Remove(Ability.RandomPlayerCreature);
            ratking.abilities.Add(Ability.AllStrike);
            ratking.abilities.Add(Ability.DrawRatOnDeath);
        }


        /// <summary>
        /// Harmony instance identified by the plugin GUID. Awake uses it to apply every patch
        /// attribute in this class.
        /// </summary>
        private readonly Harmony harmony = new Harmony(PluginGuid);

        // Patches

        // Daus behaviour for cards with the Bellist ability or trait
        [HarmonyPatch(typeof(BoardManager), "ResolveCardOnBoard")]
        [HarmonyPostfix]
        public static IEnumerator BellistResolve(IEnumerator enumerator, BoardManager __instance, PlayableCard card, CardSlot slot, float tweenLength, Action landOnBoardCallback, bool resolveTriggers)
        {
            // Only cards with ActivatedRetaliate or the Bellist trait take this path. Every other
            // card yields the enumerator handed in, which is the original coroutine or the result
            // of another postfix.
            if (card.HasAbility(Ability.ActivatedRetaliate) || card.HasTrait(Trait.Bellist))
            {
                // The received enumerator is never yielded on this path, so this branch has to
                // place the card itself. The callback plays land effects for player cards only,
                // then runs the caller's callback, then OnPlayed.
                yield return __instance.AssignCardToSlot(card, slot, tweenLength, delegate ()
				{
					if (card.IsPlayerCard())
					{
						card.Anim.PlayLandOnBoardEffects();
					}
					landOnBoardCallback?.Invoke();
					card.OnPlayed();
				}, resolveTriggers);
                // When resolveTriggers is false, the card is placed without getting Daus and
                // without firing any triggers.
                if (resolveTriggers)
                {
                    // The check avoids attaching a second Daus behaviour to a card that already
                    // has one.
                    if (card.LacksSpecialAbility(SpecialTriggeredAbility.Daus))
                    {
                        card.AddPermanentBehaviour<Daus>();
                    }
                    // Resolve triggers are fired here for cards that respond to them, after the card
                    // is already on the board, and the other board cards are told it resolved.
                    if (card.TriggerHandler.RespondsToTrigger(Trigger.ResolveOnBoard, Array.Empty<object>()))
                    {
                        yield return card.TriggerHandler.OnTrigger(Trigger.ResolveOnBoard, Array.Empty<object>());
                    }
                    // OtherCardResolve and then CardGainedSigil are sent to the other board cards
                    // with this card as the argument.
                    yield return Singleton<GlobalTriggerHandler>.Instance.TriggerCardsOnBoard(Trigger.OtherCardResolve, false, new object[]
                    {
                        card
                    });
                    yield return Singleton<GlobalTriggerHandler>.Instance.TriggerCardsOnBoard(Trigger.CardGainedSigil, false, new object[]
                    {
                        card
                    });
                }
                // Records the card as played this round only on the player's turn. Nothing else on
                // this path does that bookkeeping.
                if (Singleton<TurnManager>.Instance.IsPlayerTurn)
                {
                    __instance.playerCardsPlayedThisRound.Add(card.Info);
                }
            }
            else 
            { yield return enumerator; }
        }

        /// <summary>
        /// Runs after Daus's own check and may overwrite its answer. The attacker argument is the
        /// card that dealt the damage.
        /// </summary>
        [HarmonyPatch(typeof(Daus), "RespondsToOtherCardDealtDamage")]
        [HarmonyPostfix]
        public static void BellistRetaliate(PlayableCard attacker, PlayableCard target, ref bool __result, ref Daus __instance)
        {
            // If the attacker is dead or has no health left, Daus's original answer stands.
            if (!attacker.Dead && attacker.Health > 0)
            {
                // Answers false when the Daus holder has 0 or less attack, or when the attacker is
                // on the same side as the holder.
                if (__instance.PlayableCard.Attack <= 0 || __instance.PlayableCard.OpponentCard == attacker.OpponentCard) { __result = false; }
                else 
                { 
                    // Answers true only when the damaged card has ActivatedRetaliate. For example,
                    // an opponent card hits a player card with that sigil while the player's Daus
                    // holder has 1 attack, and the answer is true. Any other target keeps Daus's
                    // original answer.
                    if (target.HasAbility(Ability.ActivatedRetaliate))
                    {
                        __result = true;
                    } 
                }
            }
        }

        [HarmonyPatch(typeof(BoardManager), "ResolveCardOnBoard")]
        [HarmonyPostfix]
        public static IEnumerator RandomResolve(IEnumerator enumerator, BoardManager __instance, PlayableCard card, CardSlot slot, float tweenLength, Action landOnBoardCallback, bool resolveTriggers)
        {
            // The hidden list marks a card that has already rolled. Once AddRandomAbility is
            // hidden, a later resolve of the same card falls through to the received enumerator.
            if (card.HasAbility(Ability.AddRandomAbility) && !card.Status.hiddenAbilities.Contains(Ability.AddRandomAbility))
            {
                yield return __instance.AssignCardToSlot(card, slot, tweenLength, delegate ()
                {

                    // Land effects are played for cards that are not opponent cards.
                    if (!card.OpponentCard)
                    {
                        card.Anim.PlayLandOnBoardEffects();
                    }
                    landOnBoardCallback?.Invoke();
                    card.OnPlayed();
                }, resolveTriggers);
                if (resolveTriggers)
                {
                    // One roll per AddRandomAbility entry in the card's abilities. Amalgam, with
                    // two entries, loops twice with a half-second pause after each roll.
                    foreach (Ability item in card.Info.Abilities.Where((Ability random) => random == Ability.AddRandomAbility))
                    {
                        // SplitStrike is the fallback when no candidate ability is left after
                        // filtering.
                        Ability rolledAbility = Ability.SplitStrike;
                        // The seed is the save file's current seed plus the number of triggers so
                        // far this battle, so a reload at the same point repeats the same roll.
                        int randomSeed = SaveManager.SaveFile.GetCurrentRandomSeed() + Singleton<GlobalTriggerHandler>.Instance.NumTriggersThisBattle;
                        // Candidates come from the Part1Modular category in act one and
                        // Part3Modular otherwise.
                        List<Ability> learnedAbilities = AbilitiesUtil.GetLearnedAbilities(false, 0, 5, SaveManager.SaveFile.IsPart1 ? AbilityMetaCategory.Part1Modular : AbilityMetaCategory.Part3Modular);

                        // AddRandomAbility and every ability the card already has are dropped.
                        // After the first roll's mod is added, the second pass filters out that
                        // rolled ability as well.
                        learnedAbilities.RemoveAll((Ability x) => x == Ability.AddRandomAbility || card.HasAbility(x));
                        if (learnedAbilities.Count > 0)
                        {
                            // A seeded index into the remaining candidates, so with 4 candidates
                            // the index falls in the range 0 to 3.
                            rolledAbility = learnedAbilities[SeededRandom.Range(0, learnedAbilities.Count, randomSeed)];
                        }
                        card.Anim.PlayTransformAnimation();
                        // Hides the random sigil once it has been rolled. This also trips the
                        // guard at the top on any later resolve.
                        card.Status.hiddenAbilities.Add(Ability.AddRandomAbility);
                        CardModificationInfo rolledMod = new CardModificationInfo(rolledAbility);
                        // Looks first in the temporary mods and then in the card info's mods for
                        // the mod that supplied AddRandomAbility. The rolled mod copies its totem
                        // and merge flags.
                        CardModificationInfo randomSigilMod = card.TemporaryMods.Find((CardModificationInfo x) => x.HasAbility(Ability.AddRandomAbility)) ?? card.Info.Mods.Find((CardModificationInfo x) => x.HasAbility(Ability.AddRandomAbility));
                        if (randomSigilMod != null)
                        {
                            rolledMod.fromTotem = randomSigilMod.fromTotem;
                            rolledMod.fromCardMerge = randomSigilMod.fromCardMerge;
                        }
                        card.AddTemporaryMod(rolledMod);
                        yield return new WaitForSeconds(0.5f);
                    }
                    // After all rolls the card's resolve triggers fire, with its new sigils, and the
                    // other board cards are told it resolved.
                    if (card.TriggerHandler.RespondsToTrigger(Trigger.ResolveOnBoard, Array.Empty<object>()))
                    {
                        // Resolve triggers fire only after all rolls are done, so they see the
                        // card with its new sigils.
                        yield return card.TriggerHandler.OnTrigger(Trigger.ResolveOnBoard, Array.Empty<object>());
                    }
                    yield return Singleton<GlobalTriggerHandler>.Instance.TriggerCardsOnBoard(Trigger.OtherCardResolve, false, new object[]
                    {
                        card
                    });
                    yield return Singleton<GlobalTriggerHandler>.Instance.TriggerCardsOnBoard(Trigger.CardGainedSigil, false, new object[]
                    {
                        card
                    });
                }
                // As in BellistResolve, this path has to record the card as played this round
                // itself.
                if (Singleton<TurnManager>.Instance.IsPlayerTurn)
                {
                    __instance.playerCardsPlayedThisRound.Add(card.Info);
                }
            }
            else
            {
                yield return enumerator;
            }
        }

        /// <summary>
        /// The patches are applied before the card edits. GetDeclaredMethods includes private
        /// methods, and each match is invoked on this instance, in whatever order reflection
        /// returns them.
        /// </summary>
        private void Awake() // Run at app start
        {
            harmony.PatchAll(typeof(Act1Revamp));
            // Run all change_card functions
            AccessTools.GetDeclaredMethods(typeof(Act1Revamp)).Where(mi => mi.Name.StartsWith("change_card"))
                .ForEach(mi => mi.Invoke(this, null));
        }
    }
    /// <summary>
    /// A separate set of constants. The BepInPlugin attribute above reads the Act1Revamp class
    /// constants, not these, and the GUID strings differ.
    /// </summary>
    public static class MyPluginInfo
    {
		public const string PLUGIN_GUID = "Act1Revamp";
		public const string PLUGIN_NAME = "Act1Revamp";
        public const string PLUGIN_VERSION = "1.0.0";
    }

}
