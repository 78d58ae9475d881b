using UnityEngine;

/// <summary>
/// The player's coins and progress, kept in PlayerPrefs. A new player starts at picture -1, since
/// the first picture loaded is LastImageNumber + 1.
/// </summary>
public class PlayerInformation
{
    private static PlayerInformation _sharedInformation;

    public static PlayerInformation SharedInformation
    {
        get
        {
            if (_sharedInformation == null)
            {
                _sharedInformation = new PlayerInformation();
            }

            return _sharedInformation;
        }
    }

    public int Money
    {
        get { return PlayerPrefs.GetInt("Money", 0); }
        set { PlayerPrefs.SetInt("Money", value); }
    }

    public int LastImageNumber
    {
        get { return PlayerPrefs.GetInt("LastImageNumber", -1); }
        set { PlayerPrefs.SetInt("LastImageNumber", value); }
    }

    /// <summary>
    /// The values are already in PlayerPrefs; true writes them to storage at once.
    /// </summary>
    public void Save(bool toStorage)
    {
        if (toStorage)
        {
            PlayerPrefs.Save();
        }
    }
}
