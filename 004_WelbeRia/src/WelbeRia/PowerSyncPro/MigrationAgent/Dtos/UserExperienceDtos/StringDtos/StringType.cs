/*
 * Six string kinds, valued 0 to 5 in declaration order.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos
{
    public enum StringType
    {
        String,
        MultilineString,
        FileToBase64Blob,
        Url,
        Email,
        TimeLabel
    }
}
