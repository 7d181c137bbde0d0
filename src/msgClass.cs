/*
 * Holds the settings for one dialog passed to MessageScript.ShowNewMessage: its id, texts, which
 * buttons and extras appear, and an optional icon. The constructor turns on both buttons and a
 * text box and sets localized button labels, so callers override only what differs, as InAppScript
 * does when it turns cancel_button off for single-button dialogs.
 */
using UnityEngine;

[System.Serializable]
public class msgClass {

	public int windows_scale;
	public string message_id;
	public string title_text;
	public string description_text;
	public bool ok_button;
	public bool cancel_button;
	public bool coins_ui;
	public bool text_box;
	public bool line_box;
	public bool hand_tutorial;

	public string ok_button_text;
	public string cancel_button_text;
	public string coins_ui_text;

	public string adv_title_text;
	public string adv_description_text;
	public string adv_end_description_text;

	public string button_save_name;
	public string button_save_data;

	public Sprite adv_icon;


	public msgClass(){

		ok_button = true;
		cancel_button = true;
		coins_ui = false;
		text_box = true;
		line_box = false;
		hand_tutorial = false;
		coins_ui_text = "+50";
		ok_button_text = "قبول";
		cancel_button_text = "نه";
		adv_title_text = string.Empty;
		adv_description_text = string.Empty;
		adv_end_description_text = string.Empty;
		windows_scale=320;
		adv_icon = null;

	}

}
