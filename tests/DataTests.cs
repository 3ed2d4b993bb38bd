/*
 * Checks the shipped data tables through their loaders and systems. It draws packs from
 * GachaSystem and compares them with the pack's own settings, and it reads the level table at and
 * around its first boundary. It also checks that every card effect has a card the factory can
 * build, and that the starting weapon and the default character load.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GunGodz.Tests
{
    public class DataTests
    {
        [Fact]
        public void ShippedPackGivesItsCardCountWithItsRequiredTiers()
        {
            var pack = GachasLoader.Instance.Find("0");
            Assert.NotNull(pack);

            // Draws twenty times so that more than one outcome of the draw is checked against the
            // same pack rules.
            for (int i = 0; i < 20; i++)
            {
                var result = GachaSystem.Instance.ThrowGacha("0");

                Assert.Equal(pack.cardsAmount, result.cards.Length);
                // Each drawn card's tier must be one that the pack gives a weight to. Each
                // required tier must then appear at least its required number of times in every
                // draw.
                Assert.All(result.cards, card => Assert.Contains(pack.weights, w => w.tier == card.tier));
                foreach (var required in pack.requiredCardsPerTier)
                {
                    Assert.True(result.cards.Count(c => c.tier == required.tier) >= required.value);
                }
            }
        }

        [Fact]
        public void UnknownPackIdThrowsAsTheCodeHandlesIt()
        {
            // Pins the present behaviour: an id with no pack throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => GachaSystem.Instance.ThrowGacha("no such pack"));
        }

        [Fact]
        public void LevelChangesAtTheBoundaryOfTheTable()
        {
            // Traced through the table: 99 exp is still level 1 (99 of 100), and exactly 100
            // starts level 2 at 0. 175 is level 2 with 75 of 150, so progress is 75 / 150 = 0.5,
            // compared to three decimal places.
            var below = LevelSettings.Instance.CalculateLevel(99);
            var at = LevelSettings.Instance.CalculateLevel(100);
            var inside = LevelSettings.Instance.CalculateLevel(175);

            Assert.Equal(1, below.level);
            Assert.Equal(99, below.currentExp);
            Assert.Equal(100, below.nextLevelExp);
            Assert.Equal(2, at.level);
            Assert.Equal(0, at.currentExp);
            Assert.Equal(2, inside.level);
            Assert.Equal(75, inside.currentExp);
            Assert.Equal(150, inside.nextLevelExp);
            Assert.Equal(0.5f, inside.nextLevelProgress, 3);
        }

        [Fact]
        public void EveryEffectHasACardThatTheFactoryTurnsIntoAnEffectWithItsTexts()
        {
            var cards = CardsLoader.Instance.GetAllCards();
            // NONE is left out, so every other effect must have at least one card. Card ids 1 to
            // 10 must also each resolve.
            var effects = Enum.GetValues(typeof(eCardEffect)).Cast<eCardEffect>().Where(e => e != eCardEffect.NONE);

            Assert.All(effects, effect => Assert.Contains(cards, c => c.effect == effect));
            Assert.All(Enumerable.Range(1, 10), id => Assert.NotNull(CardsLoader.Instance.Find(id)));
            foreach (var card in cards)
            {
                Assert.NotNull(CardEffectFactory.CreateCardEffect(card.id));
                // The card's name is the assertion message, so a failure names the card. The four
                // texts are joined so that one check covers them all for the CA_ prefix.
                Assert.False(card.ownerEffectType == eCardEffectType.None && card.rivalEffectType == eCardEffectType.None, card.name);
                Assert.DoesNotContain("CA_", card.Name + card.Description + card.OwnerEffect + card.RivalEffect);
            }
        }

        [Fact]
        public void StartingWeaponAndCharacterExist()
        {
            var weapon = Galtevex.FKF.Weapons.WeaponsLoader.Instance.GetWeapon(MatchSettings.Instance.initialWeapon);
            Assert.NotNull(weapon);
            // Bit 10 of the weapon's collision mask (1 << 10 = 1024) must be set.
            Assert.NotEqual(0, weapon.CollisionMask & (1 << 10));
            Assert.NotNull(CharacterDataLoader.Instance.Find("DOBBERMAN"));
            Assert.DoesNotContain("CH_", CharacterDataLoader.Instance.Find("DOBBERMAN").CharacterName);
        }
    }
}
