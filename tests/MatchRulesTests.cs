// The rules a match rests on, through the game's own classes, offline: a GameManager with the
// host's prefabs. Offline both Characters are owned, and the later one is LocalPlayer.
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GunGodz.Users;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace GunGodz.Tests
{
    /// <summary>
    /// Tests drive the game on Engine's simulated clock: Tick runs one frame, Run runs a span, and
    /// RunUntil runs until a condition holds or its limit passes and returns whether the condition
    /// held.
    /// </summary>
    public class MatchRulesTests
    {
        // Start brings the battle UI and a Character; a second Character starts the match.
        private static GameManager Match(bool start = true)
        {
            // The order matters: the world is reset, scenes are registered, and the save load is
            // driven to completion for up to one simulated second, all before any match object
            // exists.
            TestWorld.Fresh();
            Scenes.Register();
            Engine.RunUntil(() => GunGodz.SaveLoad.SaveService.Instance.Load().IsCompleted, 1f);
            GameManager gm = null;
            // The UI system and persistent data are added first, then the GameManager with one
            // spawn point per side, written into its private fields through Set.
            Engine.Build(() =>
            {
                new GameObject("UISystem").AddComponent<UISystem>();
                new GameObject("GamePersistentData").AddComponent<GamePersistentData>();
                gm = new GameObject("GameManager").AddComponent<GameManager>()
                    .Set("m_spawnPointsA", new[] { Point(-10f) }).Set("m_spawnPointsB", new[] { Point(10f) });
            });
            // One 1/60 s frame runs the new components' start-up before the rival data is written
            // and the second Character is made.
            Engine.Tick(1f / 60f);
            // With start false only one Character exists, so the match stays in WaitingForPlayers,
            // which the spawn-side test relies on.
            if (start)
            {
                // What ReadCustomProperties would read from the rival's player, offline absent.
                gm.RivalData.Set("<CharacterId>k__BackingField", "HUSKY").Set("<IsGuest>k__BackingField", true);
                // This second Character is the one tests take as gm.LocalPlayer; the one made at
                // start-up is the other player.
                Object.Instantiate(Resources.Load<Character>("Character"));
            }
            return gm;
        }

        /// <summary>
        /// A bare SpawnPoint placed only by z, so a test can tell a respawn's side from the
        /// Character's z alone.
        /// </summary>
        private static SpawnPoint Point(float z)
        {
            var point = new GameObject("SpawnPoint").AddComponent<SpawnPoint>();
            point.transform.position = new Vector3(0f, 0f, z); // A at -10, B at +10
            return point;
        }

        /// <summary>
        /// Fails, with the first engine errors as its message, if the status is not reached within
        /// the given simulated seconds (12 by default).
        /// </summary>
        private static void Until(GameManager gm, eMatchStatus status, float seconds = 12f) =>
            Assert.True(Engine.RunUntil(() => gm.MatchStatus == status, seconds), Errors());
        /// <summary>
        /// Keeps failure messages short by joining at most the first three logged errors.
        /// </summary>
        private static string Errors() => string.Join("\n----\n", Engine.Errors.Take(3));
        private static void NoErrors() => Assert.True(Engine.Errors.Count == 0, Errors());
        /// <summary>
        /// Reads the private current health by name and converts the ObscuredFloat to a plain float
        /// for comparison.
        /// </summary>
        private static float Health(Character c) => (ObscuredFloat)c.Health.Get("m_currentHealth");
        /// <summary>
        /// Tests assert right after these calls without advancing the clock, so they expect the RPC
        /// to have run on the named Character by then.
        /// </summary>
        private static void Rpc(Character c, string method, params object[] args) => c.photonView.RPC(method, RpcTarget.All, args);

        [Fact]
        public void DeckIsShuffledAsAPermutationAndDrawnFromItsEnd()
        {
            var deck = new CardDeck();
            deck.AddTestCards();
            // A copy taken before shuffling, so comparing both lists sorted checks that Shuffle
            // only reorders the same cards.
            var all = deck.cards.ToList();
            deck.Shuffle();
            Assert.Equal(all.OrderBy(i => i), deck.cards.OrderBy(i => i));

            // The last three cards in reverse order: DrawCards takes from the end, so the first
            // card drawn is the last in the list.
            var top = deck.cards.AsEnumerable().Reverse().Take(3).ToList();
            Assert.Equal(top, deck.DrawCards(3));
            Assert.Equal(all.Count - 3, deck.cards.Count);
            // Asking for more than remain returns only the remaining all.Count - 3, and a draw
            // from the empty deck returns an empty list rather than failing.
            Assert.Equal(all.Count - 3, deck.DrawCards(100).Count);
            Assert.False(deck.HasCards);
            Assert.Empty(deck.DrawCards(2));

            // Every order of three comes up, so each card can also stay where it was.
            var orders = Enumerable.Range(0, 300).Select(_ =>
            {
                var d = new CardDeck(); d.cards.AddRange(new[] { 1, 2, 3 }); d.Shuffle();
                // Concatenating the ints gives keys like "213", so Distinct counts the orders
                // seen.
                return string.Concat(d.cards);
            }).Distinct().Count();
            // Six is 3!, every permutation; with 300 uniform shuffles the chance that any order
            // never appears is under 6 × (5/6)^300, far below 1e-20.
            Assert.Equal(6, orders);
        }

        [Fact]
        public void HandCursorStopsAtItsEndsAndStepsBackWhenItsCardGoes()
        {
            var hand = new CardHand();
            // An empty hand reports -1 as its selected card.
            Assert.Equal(-1, hand.SelectedCard);
            hand.AddCards(new() { 5, 6, 7 });
            // Scrolling right from the last card leaves 7 selected, so the cursor is clamped at
            // the end rather than wrapped.
            hand.SelectLastCard();
            hand.ScrollRight();
            Assert.Equal(7, hand.SelectedCard);
            // Three steps left from 7 pass 6 and stop at 5, the first card, so scrolling left is
            // clamped as well.
            hand.ScrollLeft(); hand.ScrollLeft(); hand.ScrollLeft();
            Assert.Equal(5, hand.SelectedCard);

            hand.ScrollRight();
            // The cursor is on 6 at index 1; after 6 is removed, index 1 holds 7 in [5, 7], so the
            // selection becomes 7.
            hand.RemoveCard(6);
            Assert.Equal(7, hand.SelectedCard);
            // Removing 7 leaves index 1 past the end of [5], so the cursor steps back to 5.
            hand.RemoveCard(7);
            Assert.Equal(5, hand.SelectedCard);
            // Removing the only card returns the selection to -1.
            hand.RemoveCard(5);
            Assert.Equal(-1, hand.SelectedCard);

            // Scrolled while empty, the cursor still stops at the card drawn next.
            var fresh = new CardHand();
            fresh.ScrollRight();
            fresh.AddCards(new() { 9 });
            Assert.Equal(9, fresh.SelectedCard);
        }

        [Fact]
        public void RoundsDealTheHandAndEPlaysTheCardTheWheelSelects()
        {
            var gm = Match();
            var me = gm.LocalPlayer;
            // The deck and hand are private fields read by name; the deck's list is then rewritten
            // in place, so the Cards component sees the new order.
            var deck = (CardDeck)me.Cards.Get("m_deck");
            var hand = (CardHand)me.Cards.Get("m_hand");
            // The deck is replaced during the countdown, before ResetCharacter deals, so the deal
            // comes from this known order.
            Until(gm, eMatchStatus.RoundCountdown, 6f);
            // Speed up, damage up, health up, helmet, Titan, accuracy up; the top is the end.
            deck.cards.Clear();
            // With the end as the top, the deal draws 12, 34, 31 and 4, and the next round draws
            // 14 and then 8.
            deck.cards.AddRange(new[] { 8, 14, 4, 31, 34, 12 });

            Rpc(me, "ResetCharacter"); // the master's spawn
            Until(gm, eMatchStatus.Playing);
            Assert.Equal(new[] { 12, 34, 31, 4 }, hand.cards); // MatchSettings.initialCards
            // The last card dealt, 4, is the one selected after the deal.
            Assert.Equal(4, hand.SelectedCard);

            // A negative wheel value for 0.05 s moves the selection back one card, from 4 to 31;
            // the axis is then zeroed so scrolling stops.
            Input.SetAxis("Mouse ScrollWheel", -0.1f);
            Engine.Run(0.05f);
            Input.SetAxis("Mouse ScrollWheel", 0f);
            Assert.Equal(31, hand.SelectedCard);
            // Four taps of E, 0.4 s apart, play every card; only the combined result is checked,
            // not the order of play.
            for (int i = 0; i < 4; i++) { Input.Tap(KeyCode.E); Engine.Run(0.4f); }

            Assert.False(hand.HasCards);
            // Card effects land as buffs read with a default of 1: the helmet leaves a 0.3 factor
            // and accuracy leaves 0.75, compared to three decimals.
            Assert.Equal(0.3f, me.Buffs.GetCurrentBuff(BuffConstants.HELMET, 1f), 3);
            Assert.Equal(0.75f, me.Buffs.GetCurrentBuff(BuffConstants.ACCURACY, 1f), 3);
            Assert.Equal(100 + 50 + 200, Health(me)); // MAX_HEALTH and TITAN raise the cap and heal
            Assert.Equal(4, GameManager.Performance.cardsUsed);
            Assert.Equal(1, GameManager.Performance.roundsWithUsedCards);

            // The local Character's death ends the round, and the next ResetCharacter deals from
            // what is left of the deck.
            Rpc(me, "Die", "Rival");
            Until(gm, eMatchStatus.RoundCountdown, 8f);
            Rpc(me, "ResetCharacter");
            Engine.Run(1f);
            Assert.Equal(new[] { 14, 8 }, hand.cards); // MatchSettings.cardsPerRound
            // After the reset, per-round buffs such as the helmet are gone and health is back to
            // 100, without the MAX_HEALTH and TITAN raises.
            Assert.False(me.Buffs.IsBuffActive(BuffConstants.HELMET));
            Assert.Equal(100f, Health(me));
            NoErrors();
        }

        [Fact]
        public void HitboxDamageScalesByPartArmourAndTitanAndReportsHeadshots()
        {
            var gm = Match();
            var me = gm.LocalPlayer;
            Until(gm, eMatchStatus.Playing);
            // Passing true includes inactive children; Single then requires exactly one head
            // hitbox and one other.
            var boxes = me.GetComponentsInChildren<PlayerHitbox>(true);
            var head = boxes.Single(b => b.IsHead);
            var torso = boxes.Single(b => !b.IsHead);
            // The multipliers come from each hitbox's own hit data, so the expected damage below
            // follows whatever values are set there; only head > torso is fixed.
            float h = ((PlayerHitData)head.Get("m_hitData")).GetHitMultiplier(BodyPart.Head);
            float t = ((PlayerHitData)torso.Get("m_hitData")).GetHitMultiplier(BodyPart.Torso);
            Assert.True(h > t);
            // Headshots are counted through the one-shot sounds played on the health component's
            // audio source.
            var headshots = ((AudioSource)me.Health.Get("m_source")).OneShots;
            float health = 100f;
            // Each hit checks the damage TakeDamage returns and that health dropped by exactly
            // that amount, keeping a running total in health.
            void Hit(PlayerHitbox box, float damage, float expected)
            {
                Assert.Equal(expected, box.TakeDamage(damage, "Rival"));
                Assert.Equal(health -= expected, Health(me));
            }

            // Damage is the raw amount times the part multiplier, floored to a whole point; this
            // head hit plays one headshot sound.
            Hit(head, 10f, Mathf.Floor(10f * h));
            Assert.Single(headshots);
            Hit(torso, 0.1f, 1f); // never below 1

            Rpc(me, "ApplyBuff", BuffConstants.HELMET, 0.3f, (int)Buff.eType.Override);
            // The helmet, an Override buff of 0.3, multiplies head damage by 0.3 after the part
            // multiplier.
            Hit(head, 10f, Mathf.Floor(10f * h * 0.3f));
            Assert.Single(headshots); // armour, not a headshot
            Hit(torso, 10f, Mathf.Floor(10f * t)); // the helmet guards the head only
            Rpc(me, "ApplyBuff", BuffConstants.TITAN, 1f, (int)Buff.eType.Override);
            // TITAN adds a further factor of 0.6 on top of the helmet: 30 × h × 0.3 × 0.6,
            // floored.
            Hit(head, 30f, Mathf.Floor(30f * h * 0.3f * 0.6f));

            Rpc(me, "ApplyTemporalBuff", BuffConstants.METAL_BODY, 0f, (int)Buff.eType.Override, 5f);
            Hit(torso, 30f, 0f); // no floor of 1 under full armour
            // After 5.1 s the 5 s buff has expired, so torso damage is back to 30 × t × 0.6 while
            // Titan is still active.
            Engine.Run(5.1f);
            Assert.False(me.Buffs.IsBuffActive(BuffConstants.METAL_BODY));
            Hit(torso, 30f, Mathf.Floor(30f * t * 0.6f));
            // A 999 hit to the head kills, and the death credits the rival, raising OpponentScore
            // from 0 to 1.
            head.TakeDamage(999f, "Rival");
            Assert.True(me.Health.IsDead);
            Assert.Equal(1, gm.OpponentScore);
            NoErrors();
        }

        [Fact]
        public void BuffsStackByTypeAndPoisonStopsAtOneWhileRegenHealsToTheCap()
        {
            var gm = Match();
            var me = gm.LocalPlayer;
            Until(gm, eMatchStatus.Playing);
            // Each buff is applied twice to show how its type stacks.
            for (int i = 0; i < 2; i++)
            {
                Rpc(me, "ApplyBuff", BuffConstants.DAMAGE, 1.4f, (int)Buff.eType.Multiplier);
                Rpc(me, "ApplyBuff", BuffConstants.MAX_HEALTH, 50f, (int)Buff.eType.Override);
                Rpc(me, "ApplyTemporalBuff", BuffConstants.HEALTH_REGEN, -2f, (int)Buff.eType.Additive, 8f);
            }
            // Multipliers multiply (1.4 × 1.4 = 1.96), the Override keeps 50 rather than adding to
            // 100, and the two Additive regens sum to -4.
            Assert.Equal(1.96f, me.Buffs.GetCurrentBuff(BuffConstants.DAMAGE, 1f), 3);
            Assert.Equal(50f, me.Buffs.GetCurrentBuff(BuffConstants.MAX_HEALTH, 0f));
            Assert.Equal(-4f, me.Buffs.GetCurrentBuff(BuffConstants.HEALTH_REGEN, 0f));

            // 95 damage leaves 5; at -4 a second health reaches 1 after one second and then holds
            // at 1 rather than dropping to zero.
            me.SendTakeDamageRPC(95f, eDamageType.DEFAULT, "Rival");
            Engine.Run(3f);
            Assert.Equal(1f, Health(me));
            Assert.False(me.Health.IsDead);
            Engine.Run(12f); // the second poison added its 8 s
            Assert.True(me.Buffs.IsBuffActive(BuffConstants.HEALTH_REGEN));
            // Fifteen seconds in, the poison is still active, and it ends within 1.5 s more,
            // matching 16 s from two 8 s applications.
            Assert.True(Engine.RunUntil(() => !me.Buffs.IsBuffActive(BuffConstants.HEALTH_REGEN), 1.5f));

            // Regeneration of 10 a second starts from 1; after 3.5 s health lies between 21 and
            // 41, a range that allows for tick timing.
            Rpc(me, "ApplyBuff", BuffConstants.EXTRA_HEALTH_REGEN, 10f, (int)Buff.eType.Additive);
            Engine.Run(3.5f);
            Assert.InRange(Health(me), 21f, 41f);
            Engine.Run(15f);
            // The cap is 100 plus the MAX_HEALTH override of 50, so regeneration stops at 150.
            Assert.Equal(150f, Health(me));
            Assert.Equal(0, gm.OpponentScore);
            NoErrors();
        }

        [Fact]
        public void EachRoundGoesToTheSurvivorOnceAndThreeEndTheMatch()
        {
            var gm = Match();
            var me = gm.LocalPlayer;
            // The one Character that is not LocalPlayer.
            var other = gm.Players.Single(p => p != me);
            // The lifetime loss count is read before the match so the check can require exactly
            // one more.
            int losses = User.Instance.stats.lifetimeLoses;
            for (int round = 1; round <= 3; round++)
            {
                Until(gm, eMatchStatus.RoundCountdown, 8f);
                Rpc(me, "ResetCharacter"); // the master's spawn
                Until(gm, eMatchStatus.Playing);
                Assert.Equal(round, GameManager.Performance.rounds);
                // A 999 hit kills at once and ends the round before any time passes.
                me.SendTakeDamageRPC(999f, eDamageType.DEFAULT, "Rival");
                Assert.Equal(eMatchStatus.RoundEnded, gm.MatchStatus);
                Rpc(other, "Die", "Rex"); // a second death in an ended round scores nothing
                Assert.Equal(round, gm.OpponentScore);
            }
            // After the third round the match ends within 3 s; 2 more seconds let the defeat reach
            // the stats and the result label.
            Until(gm, eMatchStatus.MatchEnded, 3f);
            Engine.Run(2f);
            Assert.Equal(0, gm.LocalScore);
            Assert.False(GameManager.Performance.victory);
            Assert.Equal(losses + 1, User.Instance.stats.lifetimeLoses);
            Assert.Equal("Defeat", ((TMPro.TMP_Text)UIBattleController.Instance.Get("m_victoryOutput")).text);
            NoErrors();
        }

        [Fact]
        public void ScoresAndFeedMessagesThatComeTogetherEachReachTheirSide()
        {
            // No second Character is made, so only the UI built at start-up is used.
            Match(start: false);
            var score = UIBattleController.Instance.Score;
            var own = (ScoreWidget)score.Get("m_ownScore");
            score.AddLocalRound(1);
            Engine.Run(1f);
            score.AddRivalRound(1); // before the own skull reached its widget
            Engine.Run(3f);
            // The own widget shows sprite index 1, one round, so the rival round that arrived
            // during its animation did not take its place.
            Assert.Same(((Sprite[])own.Get("m_scoreSprites"))[1], ((UnityEngine.UI.Image)own.Get("m_scoreIcon")).sprite);

            var feed = (CardsFeedContent)UIBattleController.Instance.Cards.Get("m_feedContent");
            // The own message is added first and the rival's while it shows; after 0.5 s the rival
            // container holds exactly one widget, labelled Healed.
            feed.AddFeedMessage("Poisoned", true);
            feed.AddFeedMessage("Healed", false); // while the own one shows
            Engine.Run(0.5f);
            var rival = ((Transform)feed.Get("m_rivalContainer")).GetComponentsInChildren<EffectFeedWidget>();
            Assert.Equal("Healed", ((TMPro.TMP_Text)Assert.Single(rival).Get("m_label")).text);
            NoErrors();
        }

        [Fact]
        public void TimeScaleChangesEndAtZeroOrWhenReplacedAndThenAllowBulletTime()
        {
            TestWorld.Fresh();
            var slowMo = SlowMoController.Instance;
            // The test checks that a change to 0 over 0.2 s completes within 0.5 s even though the
            // time scale it drives reaches 0.
            var stop = slowMo.ChangeTimeScale(0f, 0.2f);
            Engine.Run(0.5f);
            Assert.True(stop.IsCompleted);
            Assert.Equal(0f, Time.timeScale);

            var first = slowMo.ChangeTimeScale(0.5f, 1f);
            Engine.Run(0.2f);
            // The second change starts 0.2 s into the first's 1 s; the first task completes as
            // well, ended by the replacement instead of left pending.
            var second = slowMo.ChangeTimeScale(1f, 0.2f);
            Engine.Run(0.5f);
            Assert.True(first.IsCompleted && second.IsCompleted);

            // Sets the scale straight to 1 with no duration before bullet time is entered.
            slowMo.ChangeTimeScale(1f, 0f, null);
            slowMo.BulletTime(1f);
            Assert.True(slowMo.InBulletTime);
            Engine.Run(1.1f);
            // One second of bullet time ends within 1.1 s and leaves the time scale at 1.
            Assert.False(slowMo.InBulletTime);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ARoundAimedShortOfItsRangeFliesOnAlongItsLine()
        {
            TestWorld.Fresh();
            Projectile round = null;
            Engine.Build(() => round = new GameObject("Round").AddComponent<Rigidbody>().gameObject.AddComponent<Projectile>());
            round.Fire(new Vector3(0f, 0f, 1f), 10f, 20f, 5f); // 10 units a second
            Engine.Run(1f);
            // After 1 s the round sits at z ≈ 10, compared to whole units, so it kept its speed
            // along +z.
            Assert.Equal(10f, round.transform.position.z, 0);
        }

        [Fact]
        public void AShakeStartsAroundTheRecordedPositionAndReturnsToIt()
        {
            TestWorld.Fresh();
            ScreenShaker shaker = null;
            Engine.Build(() => shaker = new GameObject("Camera").AddComponent<ScreenShaker>());
            var center = new Vector3(0f, 5f, 0f);
            shaker.transform.localPosition = center;
            // One frame lets the shaker take the position set just before as its centre.
            Engine.Tick(1f / 60f);
            shaker.AddShakeImpact(1f);
            Engine.Tick(1f / 60f);
            // One frame after an impact of 1, the offset from the centre is between 0.1 and 1.01.
            Assert.InRange(Vector3.Distance(center, shaker.transform.localPosition), 0.1f, 1.01f);
            Engine.Run(0.5f);
            // Half a second later it is back exactly at the centre, by Vector3 equality.
            Assert.Equal(center, shaker.transform.localPosition);
        }

        [Fact]
        public void SpawnSideFollowsTheLeadWithTiesToTheOwnerAndALoneDeathRespawns()
        {
            var gm = Match(start: false);
            var me = gm.LocalPlayer;
            Assert.Equal(eMatchStatus.WaitingForPlayers, gm.MatchStatus);
            var a = gm.SpawnPointsA[0]; var b = gm.SpawnPointsB[0];
            // When the scores are tied or the local side leads, GetSpawnPoint(true) gives A and
            // false gives B; when the local side trails 0–1, the two swap.
            gm.LocalScore = 1; gm.OpponentScore = 1;
            Assert.Same(a, gm.GetSpawnPoint(true)); Assert.Same(b, gm.GetSpawnPoint(false));
            gm.LocalScore = 2;
            Assert.Same(a, gm.GetSpawnPoint(true)); Assert.Same(b, gm.GetSpawnPoint(false));
            gm.LocalScore = 0;
            Assert.Same(b, gm.GetSpawnPoint(true)); Assert.Same(a, gm.GetSpawnPoint(false));

            // The death registers at once, and 1.1 s later the Character is alive again.
            Rpc(me, "Die", "Gravity");
            Assert.True(me.Health.IsDead, Errors());
            Engine.Run(1.1f);
            Assert.False(me.Health.IsDead);
            Assert.Equal(10f, me.transform.position.z, 1); // trailing 0–1: side B
            Assert.Equal(1, gm.OpponentScore); // not scored while waiting
            NoErrors();
        }
    }
}
