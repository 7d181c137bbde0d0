/// <summary>
/// The daily challenge statistics, saved as JSON under "ch_tag" and sent as push tags
/// (SaveChallengeTags). The re_ fields count today only and are reset on a new day.
/// </summary>
[System.Serializable]
public class chtag {
	public int id;				// days on which a challenge was started
	public int score;			// sum of all run scores
	public int day_score;		// today's best score
	public int win;
	public int lost;
	public int reward;			// coins paid out for special words
	public int re_today;		// runs started today
	public int re_coins;		// replays paid with coins
	public int re_video;		// replays paid with a video
	public int special;			// special words found
	public int re_today_pay;
	public int re_today_free;
	public int re_win;
	public int re_lost;
}
