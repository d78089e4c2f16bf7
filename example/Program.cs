// Does the host's part for the plug-in on the stand-ins in stubs/: loads it as the loader would,
// prints the card catalogue, then resolves each CARD argument (Name or Name+Sigil+...) on the
// board on the player's turn and lets an opponent's Wolf strike it.
using DiskCardGame;
using InscryptionAPI.Card;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

typeof(Act1Revamp.Act1Revamp).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Act1Revamp.Act1Revamp(), null);

string Sigils(IEnumerable<Ability> abilities) => string.Join(", ", abilities);
foreach (CardInfo info in CardManager.BaseGameCards)
{
    Console.WriteLine($"{info.name}: blood {info.cost}, bones {info.bonesCost}, attack {info.baseAttack}, health {info.baseHealth}, sigils [{Sigils(info.Abilities)}]");
}

BoardManager board = Singleton<BoardManager>.Instance;
Singleton<TurnManager>.Instance.IsPlayerTurn = true;
List<PlayableCard> resolved = new List<PlayableCard>();
foreach (string argument in args)
{
    string[] parts = argument.Split('+');
    PlayableCard card = new PlayableCard { Info = CardManager.BaseGameCards.CardByName(parts[0]) ?? throw new ArgumentException($"No card named {parts[0]}") };
    foreach (string sigil in parts.Skip(1))
    {
        card.AddTemporaryMod(new CardModificationInfo(Enum.Parse<Ability>(sigil)) { fromTotem = true });
    }
    board.StartCoroutine(board.ResolveCardOnBoard(card, new CardSlot(), 0.1f, null, true));
    resolved.Add(card);
    Console.WriteLine($"{argument} resolved: gained [{Sigils(card.TemporaryMods.Skip(parts.Length - 1).SelectMany(m => m.abilities))}], " +
        $"Daus {!card.LacksSpecialAbility(SpecialTriggeredAbility.Daus)}, cards played this round {board.playerCardsPlayedThisRound.Count}");
}

PlayableCard wolf = new PlayableCard { Info = CardManager.BaseGameCards.CardByName("Wolf"), OpponentCard = true };
foreach (PlayableCard card in resolved)
{
    foreach (Daus daus in resolved.SelectMany(c => c.TriggerHandler.receivers.OfType<Daus>()))
    {
        Console.WriteLine($"Wolf strikes {card.Info.name}: Daus of {daus.PlayableCard.Info.name} answers {daus.RespondsToOtherCardDealtDamage(wolf, wolf.Attack, card)}");
    }
}
