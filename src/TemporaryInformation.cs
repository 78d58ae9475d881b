/*
 * Holds values passed between scenes in memory only. A single instance is created on first access,
 * and its TargetLevelName tells the loader scene which scene to open next.
 */
using UnityEngine;

public class TemporaryInformation
{
    private static TemporaryInformation _sharedInformation;

    public static TemporaryInformation SharedInformation
    {
        get
        {
            if (_sharedInformation == null)
            {
                _sharedInformation = new TemporaryInformation();
            }

            return _sharedInformation;
        }
    }

    /// <summary>
    /// Цель перемещения в сцены.
    /// </summary>
    public string TargetLevelName { get; set; }
}
