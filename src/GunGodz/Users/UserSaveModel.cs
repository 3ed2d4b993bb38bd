/*
 * Serializable model of a user's save data, split into public profile fields and private progress.
 * LocalSaveController stores each part as JSON and replaces the static Instance with a fresh model
 * on load. Field names are used as the JSON keys.
 */
using System;

namespace GunGodz.Users
{
    [Serializable] 
	public class UserSaveModel
	{
		public static UserSaveModel Instance { get; set; }
		public PublicData public_data;
		public PrivateData private_data;
		
		[Serializable] public class PublicData {
			public string nickname;
			public string character;
			public string UUID;
		}

        [Serializable] public class PrivateData {
            public long exp;
            public Card[] cards;
            public Deck[] decks;
            public int[] packs;

            /// <summary>
            /// Card entries pair a card id with the number owned.
            /// </summary>
            [Serializable] public struct Card {
                public int id;
                public int amount;
            }

            /// <summary>
            /// Deck entries hold a deck id and an array of card ids.
            /// </summary>
            [Serializable] public struct Deck {
                public int id;
                public int[] cards;
            }
        }
    }
}
