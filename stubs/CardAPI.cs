// Stand-in for the card API library the plug-in depends on: its views of the game's own cards
// and abilities, so what is changed through them is what the game uses.
using DiskCardGame;
using System.Collections.Generic;
using System.Linq;

namespace InscryptionAPI.Card
{
    public static class CardManager
    {
        public static IEnumerable<CardInfo> BaseGameCards => CardLoader.AllData;

        public static CardInfo CardByName(this IEnumerable<CardInfo> cards, string name)
        {
            return cards.FirstOrDefault(c => c.name == name);
        }
    }

    public class FullAbility
    {
        public AbilityInfo Info;
    }

    public static class AbilityManager
    {
        public static IEnumerable<FullAbility> BaseGameAbilities => AbilitiesUtil.AllData.Select(info => new FullAbility { Info = info });

        public static FullAbility AbilityByID(this IEnumerable<FullAbility> abilities, Ability id)
        {
            return abilities.FirstOrDefault(a => a.Info.ability == id);
        }
    }
}
