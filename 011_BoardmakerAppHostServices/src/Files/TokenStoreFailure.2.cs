/*
 * Lists the ways a token store operation can fail.
 */
namespace Boardmaker.AppHostServices.Files
{
    public enum TokenStoreFailure
    {
        SecureReadFailed,
        SecureWriteFailed,
        MigrationDoneFileWriteFailed,
        InvalidTokenData,
    }
}
