/*
 * Serializable purchase report that AddPurchaseToServer fills and turns into JSON with
 * JsonUtility: the package bought and its price, running totals, player progress and challenge
 * stats, identifiers, and the full confirmation reply in factor_data.
 */
using UnityEngine;

[System.Serializable]
public class purData {

	public int buy;
	public int price;
	public string packageName;

	public int coins_purchases;
	public int price_purchases;
	public int price_counter;
	public string token;

	public int coins;
	public int tips;
	public int level;
	public int days;

	public int challenge_days;
	public int replay_today;
	public int replay_coins;
	public int replay_video;
	public int today_score;
	public int replay_score;
	public int wins;
	public int lost;

	public int word_level;
	public int word_find;
	public int videoAds;

	public string hash;
	public string guid;
	public string name;
	public string version;
	public string date;
	public string register_date;

	public conf factor_data;

}
