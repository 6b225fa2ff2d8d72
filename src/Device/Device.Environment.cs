/*
 * Maps the device language to the localized name of the camera folder, which VideoFolderList uses
 * to build the default camera folder path. Several languages share the English name "Camera". Any
 * language not listed falls back to the Simplified Chinese name.
 */
using System;
using ZALRELIN.Common;

namespace Device
{
class Environment
{
    public static string GetVideoFolderNameByLanguage(Language language)
    {
        switch (language)
        {
            case Language.English: return "Camera";
            case Language.ChineseSimplified: return "相机";
            case Language.ChineseTraditional: return "相機";
            case Language.Russian: return "Camera";
            case Language.French: return "Appareil photo";
            case Language.Italian: return "Fotocamera";
            case Language.German: return "Kamera";
            case Language.Spanish: return "Cámara";
            case Language.Portuguese: return "Camera";
            case Language.Turkish: return "Kamera";
            case Language.Japanese: return "カメラ";
            case Language.Korean: return "Camera";
            case Language.Arabic: return "Camera";
            case Language.Persian: return "Camera";
            case Language.Thai: return "กล้องถ่ายรูป";
            case Language.Greek: return "Φωτογραφική Μηχανή";
            case Language.Hebrew: return "מצלמה";
            case Language.Czech: return "Fotoaparát";
            case Language.Dutch: return "Camera";
            case Language.Norwegian: return "Kamera";
            case Language.Swedish: return "Kamera";
            case Language.Catalan: return "Càmera";
            case Language.Croatian: return "Kamera";
            case Language.Danish: return "Kamera";
            case Language.Finnish: return "Kamera";
            case Language.Hungarian: return "Kamera";
            case Language.Indonesian: return "Kamera";
            case Language.Malay: return "Kamera";
            case Language.Polish: return "Aparat";
            case Language.Romanian: return "Camera foto";
        }

        // Reached for every language without a case above, giving the same result as
        // ChineseSimplified.
        return "相机";
    }
}
}
