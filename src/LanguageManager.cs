/*
 * Picks the text object for the device language. Start hides all three language objects, asks
 * GetLocation, saves the result's name under "language" in PlayerPrefs and turns on the matching
 * object, with English for anything but the two Chinese cases. GetLocation reads a code from an
 * Android Java class and falls back to TaiWan when that call throws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QCARExt;

public class LanguageManager : MonoBehaviour {
	
	public GameObject word_ZH_Hans;
	public GameObject word_ZH_Hant;
	public GameObject word_EN;

	// Use this for initialization
	void Start () {
		word_ZH_Hans.SetActive(false);
		word_ZH_Hant.SetActive(false);
		word_EN.SetActive(false);
		
		Location location = GetLocation();
		PlayerPrefs.SetString("language",location.ToString());
		switch (location)
        {
            case Location.TaiWan:
                word_ZH_Hant.SetActive(true);
                break;
            case Location.Mainland:
                word_ZH_Hans.SetActive(true);
                break;
            case Location.US:
            case Location.Europe:
            default:
                word_EN.SetActive(true);
                break;
        }
	}

    private static Dictionary<string,int> languageCodes = new Dictionary<string, int>()
        {
            {"CHS",2},
            {"CHT",4}
        };
	
	public static Location GetLocation()
	{
	    Location location = Location.TaiWan;

        try
        {
            // The using block disposes the Java object once the code has been read.
            using (AndroidJavaObject javaLanguageManager = new AndroidJavaObject("cn.easyar.utils.LanguageManager"))
            {
                string lang = javaLanguageManager.Call<string>("GetLang");

                // "CHS" gives Mainland and "CHT" gives TaiWan. Any other string, null included,
                // falls to the default and gives US.
                switch (lang)
                {
                    case "CHS":
                        location = Location.Mainland;
                        break;
                    case "CHT":
                        location = Location.TaiWan;
                        break;
                    case "EN":
                    default:
                        location = Location.US;
                        break;
                }
            }
        }
        catch (Exception e)
        {
            // Any exception from creating the Java object or calling GetLang lands here. The
            // result is then TaiWan, the same as the initial value.
            Debug.Log(e.ToString());
            BugReporter.Instance.Report("2013001", "70001", "Bug", "Can not get the language.");
            location = Location.TaiWan;
        }

        return location;
	}
}
