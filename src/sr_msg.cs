/// <summary>
/// The server's message/config JSON (MobileAds.ServerMessageUpdate): names and types are the format.
/// </summary>
[System.Serializable]
public class sr_msg_man
{
	/// <summary>
	/// Both fields carry the same sr_msg layout.
	/// </summary>
	public sr_msg old_message, new_message;
}

/// <summary>
/// No field has an initialiser, so any field the JSON leaves out keeps its type default: null text,
/// false or zero.
/// </summary>
[System.Serializable]
public class sr_msg
{
	public string last_version, message_file, hint_offer_id, hint_offer_date, package_installed;
	/// <summary>
	/// start_date and end_date stay as text here, and any parsing is left to the code that reads
	/// them.
	/// </summary>
	public string special_shop_shortname, special_shop_name, start_date, end_date;
	public string message_id, message_title, message_button, message_text, button_event;
	public bool enabled, zarinpal_method, hint_offer_active, hint_show_timer, hint_date_support;
	public bool free_challenge, open_challenge, menu_banner, windows_banner, level_banner;
	public bool special_shop_package, push_new_update, newuser_shop_package;
	public int video_ads, video_ads_time, level_start_banners, video_ads_start, hint_offer_discount, hint_offer_time;
	public int evrevio_banner_ads, level_counter_banner, pause_timer_banner, ads_timer, ads_pause_timer;
	public int newuser_shop_level, newuser_package_time, special_shop_package_id, message_scale;
}
