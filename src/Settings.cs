/*
 * Static options shared across the game; mouseSens scales raw mouse axes in PlayerController.
 */
using UnityEngine;

public class Settings
{
    public static float mouseSens = 2f;
    public static int vSyncCount = 0;
    public static bool motionBlur = true;
    public static bool bloom = true;
    public static bool ambOccl = true;
    public static bool uiPostProcess = false;
    public static bool showFPS = false;
}
