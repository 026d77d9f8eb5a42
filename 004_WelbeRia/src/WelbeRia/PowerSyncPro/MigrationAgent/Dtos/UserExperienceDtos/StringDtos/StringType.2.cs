/*
 * String kinds for user experience text: plain, multiline, file blob, URL, email and time label.
 */
using System.Reflection;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos;

[Obfuscation(Exclude = true, Feature = "renaming")]
public enum StringType
{
    String,
    MultilineString,
    FileToBase64Blob,
    Url,
    Email,
    TimeLabel
}
