/*
 * Serializable PDF security options covering an enable flag, permission flags, key length, and the
 * passwords or merge field names used to open the document or change its permissions. The sd_ keys
 * are declared here but not read by the code shown.
 */
using System.Runtime.Serialization;

namespace pdfMachineMerge
{
    [DataContract]
    public class SecuritySettings
    {
        public const string SD_ENABLED = "sd_enabled";

        const string SD_FLAGS = "sd_permissionFlags";
        const string SD_KEYLEN = "sd_keyLen";
        const string SD_USER = "sd_up";
        const string SD_OWNER = "sd_op";
        const string SD_OPEN_PWD_MERGE_FIELD = "sd_openPwdMergeField";
        const string SD_PERM_PWD_MERGE_FIELD = "sd_permPwdMergeField";

        const int defPermFlags128 = -3904;

        [DataMember] public bool enable;
        [DataMember] public int permissions;
        /// <summary>
        /// Defaults to 16 unless a caller or deserialized data overrides it.
        /// </summary>
        [DataMember] public int keyLen = 16;
        [DataMember] public string openPassword = "";
        [DataMember] public string openPwdFieldName = "";
        [DataMember] public string permPassword = "";
        [DataMember] public string permPwdFieldName = "";

        public SecuritySettings()
        {
        }

        /// <summary>
        /// Every field is a value type or an immutable string, so the copy can be changed without
        /// affecting the source object.
        /// </summary>
        public SecuritySettings shallowCopy()
        {
            return (SecuritySettings)this.MemberwiseClone();
        }
    }
}
