/*
 * Checks what the Act1Revamp plug-in does once its Awake has run: the Harmony postfixes it
 * registers, the stat and sigil changes to the shared catalogue cards, and the Daus behaviour and
 * random-sigil rolls that happen when a card resolves. A static constructor loads the plug-in
 * once, and every test then drives cards through the board singleton's resolve routine, which
 * StartCoroutine here runs to its end before returning. The catalogue entries, the board, the turn
 * flag and the save file are process-wide statics that keep their changes from test to test, so
 * parallel runs are turned off and resolved cards stay on the board, hearing the resolves of later
 * tests.
 */
using DiskCardGame;
using HarmonyLib;
using InscryptionAPI.Card;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Act1Revamp.Tests
{
    public class Act1RevampTests
    {
        // The plug-in is loaded once for the whole run, as the loader does; Pronghorn first gets the
        // MoveBeside sigil that the plug-in removes.
        static Act1RevampTests()
        {
            // MoveBeside goes in before Awake runs, so SigilRedesigns can show that the plug-in
            // replaced it with SplitStrike rather than only adding a sigil.
            Get("Pronghorn").abilities.Add(Ability.MoveBeside);
            // With the player's turn set, every resolve in these tests appends the card's info to
            // playerCardsPlayedThisRound, which BellCardsResolveWithOneDausBehaviour checks.
            Singleton<TurnManager>.Instance.IsPlayerTurn = true;
            // Awake is private, so it is invoked by reflection on a new plug-in object, and it
            // must run before any test reads the catalogue or resolves a card.
            typeof(Act1Revamp).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Act1Revamp(), null);
        }

        /// <summary>
        /// Its CardsOnBoard list keeps every card that any test has resolved, so each later resolve
        /// also broadcasts OtherCardResolve to all of those cards.
        /// </summary>
        private static readonly BoardManager board = Singleton<BoardManager>.Instance;

        /// <summary>
        /// Runs the whole resolve routine, with triggers on, before returning; each call uses a
        /// fresh slot.
        /// </summary>
        private static PlayableCard Resolve(PlayableCard card)
        {
            board.StartCoroutine(board.ResolveCardOnBoard(card, new CardSlot(), 0.1f, null, true));
            return card;
        }

        /// <summary>
        /// Returns the shared catalogue entry itself, so the values read are the ones Awake left in
        /// it; a name that is not in the catalogue gives null.
        /// </summary>
        private static CardInfo Get(string name)
        {
            return CardManager.BaseGameCards.CardByName(name);
        }

        /// <summary>
        /// Builds a card outside the catalogue at 1 attack and 1 health, so a test can change its
        /// info freely; the last check of the Daus test lowers that attack to 0.
        /// </summary>
        private static PlayableCard Card(string name, params Ability[] abilities)
        {
            CardInfo info = new CardInfo { name = name, baseAttack = 1, baseHealth = 1 };
            info.abilities.AddRange(abilities);
            return new PlayableCard { Info = info };
        }

        // Hears every trigger that reaches its card.
        private class Recorder : TriggerReceiver
        {
            /// <summary>
            /// Triggers in the order they reached this card, one entry per delivery.
            /// </summary>
            public List<Trigger> heard = new List<Trigger>();

            /// <summary>
            /// Answering true makes the card's handler pass every trigger on to OnTrigger.
            /// </summary>
            public override bool RespondsToTrigger(Trigger trigger, object[] otherArgs)
            {
                return true;
            }

            public override IEnumerator OnTrigger(Trigger trigger, object[] otherArgs)
            {
                heard.Add(trigger);
                yield break;
            }
        }

        [Fact]
        public void Awake_PatchesBothMethodsAndRunsEveryCardChange()
        {
            // GetPatchInfo reports the patches Harmony holds on a method, and Owners lists the
            // Harmony ids that added them.
            Patches resolve = Harmony.GetPatchInfo(typeof(BoardManager).GetMethod("ResolveCardOnBoard"));
            Patches retaliate = Harmony.GetPatchInfo(typeof(Daus).GetMethod("RespondsToOtherCardDealtDamage"));
            Assert.Equal(2, resolve.Postfixes.Count);
            Assert.Single(retaliate.Postfixes);
            Assert.All(resolve.Owners.Concat(retaliate.Owners), owner => Assert.Equal(Act1Revamp.PluginGuid, owner));
            // Every card of the catalogue is one that a change_card method looks up and changes.
            Assert.All(CardManager.BaseGameCards, c => Assert.True(c.cost + c.bonesCost + c.baseAttack + c.baseHealth + c.abilities.Count > 0, c.name));
        }

        [Fact]
        public void StatRebalances()
        {
            // Pairs are compared as tuples, so one assertion checks two values at once; every
            // catalogue field starts at 0.
            Assert.Equal((0, 2), (Get("Kingfisher").cost, Get("Kingfisher").bonesCost));
            Assert.Equal((2, 0), (Get("Vulture").cost, Get("Vulture").bonesCost));
            Assert.Equal((2, 2), (Get("Alpha").cost, Get("Alpha").baseAttack));
            Assert.Equal(2, Get("JerseyDevil").baseHealth);
            Assert.Equal((1, 3), (Get("Snelk").cost, Get("Snelk").baseHealth));
            Assert.Equal((1, 2, 1), (Get("Bull").cost, Get("Bull").baseAttack, Get("Bull").baseHealth));
            Assert.Equal((2, 5), (Get("Snapper").baseAttack, Get("Snapper").baseHealth));
        }

        [Fact]
        public void SigilRedesigns()
        {
            Assert.Equal(new[] { Ability.BoneKing }, Get("Elk").abilities);
            // Only SplitStrike is left, so the MoveBeside added before Awake has been removed.
            Assert.Equal(new[] { Ability.SplitStrike }, Get("Pronghorn").abilities);
            Assert.Equal(new[] { Ability.AddRandomAbility, Ability.AddRandomAbility }, Get("Amalgam").abilities);
            // BaseGameAbilities wraps the same AbilityInfo objects on each call, so the canStack
            // set by the plug-in shows through a fresh enumeration.
            Assert.True(AbilityManager.BaseGameAbilities.AbilityByID(Ability.AddRandomAbility).Info.canStack);
            Assert.Equal(new[] { Ability.AllStrike, Ability.DrawRatOnDeath }, Get("RatKing").abilities);
            Assert.Equal(new[] { Ability.Reach, Ability.Transformer }, Get("BaitBucket").abilities);
        }

        [Fact]
        public void BellCardsResolveWithOneDausBehaviour()
        {
            PlayableCard retaliating = Card("Bell", Ability.ActivatedRetaliate);
            PlayableCard bellist = Card("Bellist");
            bellist.Info.traits.Add(Trait.Bellist);
            Recorder recorder = new Recorder();
            bellist.TriggerHandler.receivers.Add(recorder);
            // The ActivatedRetaliate card is resolved twice, to show that a second resolve adds no
            // second Daus.
            foreach (PlayableCard card in new[] { retaliating, bellist, retaliating })
            {
                Resolve(card);
            }
            Assert.Single(retaliating.TriggerHandler.receivers.OfType<Daus>());
            // In the trace checked next, the bellist's ResolveOnBoard comes first because a card's
            // own handler fires before the board broadcast, and its own OtherCardResolve follows
            // because AssignCardToSlot has already put it on the board.
            Assert.Same(bellist, Assert.Single(bellist.TriggerHandler.receivers.OfType<Daus>()).PlayableCard);
            // The bellist hears its own resolve, then the other bell card's.
            Assert.Equal(new[] { Trigger.ResolveOnBoard, Trigger.OtherCardResolve, Trigger.CardGainedSigil, Trigger.OtherCardResolve, Trigger.CardGainedSigil }, recorder.heard);
            Assert.Contains(bellist.Info, board.playerCardsPlayedThisRound);

            // The plain card gains no Daus, yet its resolve still reaches the bellist as one more
            // OtherCardResolve, taking the count from 5 to 6.
            PlayableCard plain = Resolve(Card("Plain"));
            Assert.Empty(plain.TriggerHandler.receivers);
            Assert.Equal(Trigger.OtherCardResolve, recorder.heard.Last());
            Assert.Equal(6, recorder.heard.Count);
            Assert.Contains(plain.Info, board.playerCardsPlayedThisRound);
        }

        [Fact]
        public void DausRetaliatesForStruckActivatedRetaliateCards()
        {
            PlayableCard owner = Resolve(Card("Bell", Ability.ActivatedRetaliate));
            // Single throws unless the resolve added exactly one Daus.
            Daus daus = owner.TriggerHandler.receivers.OfType<Daus>().Single();
            PlayableCard attacker = Card("Attacker");
            attacker.OpponentCard = true;
            PlayableCard bellist = Card("Bellist");
            bellist.Info.traits.Add(Trait.Bellist);

            // A living opponent striking the owner gets a true answer even though the owner lacks
            // the Bellist trait that the game's own rule looks for.
            Assert.True(daus.RespondsToOtherCardDealtDamage(attacker, 1, owner));
            // This attacker is not an opponent card, so the answer is false.
            Assert.False(daus.RespondsToOtherCardDealtDamage(Card("Ally"), 1, owner));
            attacker.Dead = true;
            Assert.False(daus.RespondsToOtherCardDealtDamage(attacker, 1, owner));
            // A Bellist target still answers true with a dead attacker, so the game's own chime
            // result is kept.
            Assert.True(daus.RespondsToOtherCardDealtDamage(attacker, 1, bellist));
            attacker.Dead = false;
            owner.Info.baseAttack = 0;
            // With the owner's attack at 0, even the Bellist strike gets no answer; only this
            // test's own card info is changed.
            Assert.False(daus.RespondsToOtherCardDealtDamage(attacker, 1, bellist));
        }

        [Fact]
        public void AmalgamRollsTwoDifferentLearnedSigilsOnce()
        {
            PlayableCard amalgam = new PlayableCard { Info = Get("Amalgam") };
            Recorder recorder = new Recorder();
            amalgam.TriggerHandler.receivers.Add(recorder);
            Resolve(amalgam);
            // A single CardGainedSigil reaches the card, although it gains two sigils.
            Assert.Equal(new[] { Trigger.ResolveOnBoard, Trigger.OtherCardResolve, Trigger.CardGainedSigil }, recorder.heard);
            Ability[] rolled = amalgam.TemporaryMods.SelectMany(m => m.abilities).ToArray();
            // Counts distinct values across every rolled mod, so a repeated sigil would fail here.
            Assert.Equal(2, rolled.Distinct().Count());
            Assert.DoesNotContain(Ability.AddRandomAbility, rolled);
            // AddRandomAbility itself goes to the hidden abilities instead of staying among the
            // shown ones.
            Assert.Contains(Ability.AddRandomAbility, amalgam.Status.hiddenAbilities);
            Resolve(amalgam);
            // A second resolve leaves the mod count at 2, so Amalgam rolls only on its first
            // resolve.
            Assert.Equal(2, amalgam.TemporaryMods.Count);
        }

        [Fact]
        public void EmptyPoolGivesSplitStrikeWithTheRandomSigilsOrigin()
        {
            PlayableCard card = Card("Merged");
            // The random sigil sits in a merge mod on the card info, not in its base abilities,
            // and Info.Abilities still reports it.
            card.Info.Mods.Add(new CardModificationInfo(Ability.AddRandomAbility) { fromCardMerge = true });
            // IsPart1 is turned off for this one resolve and restored in finally, because the save
            // file is shared by every test and a failure would otherwise leave it off.
            SaveManager.SaveFile.IsPart1 = false;
            try
            {
                Resolve(card);
            }
            finally
            {
                SaveManager.SaveFile.IsPart1 = true;
            }
            CardModificationInfo rolled = Assert.Single(card.TemporaryMods);
            Assert.Equal(new[] { Ability.SplitStrike }, rolled.abilities);
            // The rolled mod takes its fromCardMerge flag from the mod that held AddRandomAbility.
            Assert.True(rolled.fromCardMerge);
        }
    }
}
