/*
 * Numeric error codes sent in ErrorResponse.Code, grouped roughly by tens. The 100s cover request
 * and file problems, 110 to 114 arguments and file types, 120 versions, 130 missing files, 140 to
 * 147 network and authorization, and 196 to 199 unknown failures. ResponseCode gives a few of
 * these numbers alternative names.
 */
namespace Caltavio.VidSeg.Client.Native
{
    /// <summary>
    /// Values are compile-time constants, so code that uses them compiles the numbers in directly.
    /// Renumbering a code means rebuilding every assembly that uses it.
    /// </summary>
    public static class ErrorCode
    {
        public const int Unknown = 0;

        public const int BadFileStructure = 100;

        public const int ProjectIntegrityCheckFailed = 101;

        public const int RequestAbnormal = 102;

        public const int CommandNotFound = 103;

        public const int ArgumentIncompatible = 111;

        /// <summary>
        /// Declared after 111 but numerically smaller. The numbers themselves are what clients see,
        /// not the order of declaration.
        /// </summary>
        public const int ArgumentOutOfRange = 110;

        /// <summary>
        /// Type of the file is not what it claimed to be.
        /// </summary>
        public const int UnrecognizedType = 112;

        public const int NotVideo = 113;

        public const int TooMuchVideos = 114;

        public const int BadVersionNumber = 120;

        /// <summary>
        /// ControllerBase.NotFound always reports this code.
        /// </summary>
        public const int FileNotFound = 130;

        public const int NetworkIssue = 140;

        /// <summary>
        /// The expire date is reached.
        /// </summary>
        public const int Expired = 141;

        public const int FailedToAuthorize = 142;

        public const int Locked = 143;

        public const int KeyNotFound = 144;

        public const int KeyExpired = 145;

        public const int KeyUsed = 146;

        public const int NotLogin = 147;

        public const int UnknownResponse = 196;

        public const int UnknownStatusCode = 197;

        public const int UnknownProtocolError = 198;

        public const int UnknownIssue = 199;
    }

    /// <summary>
    /// The codes ActivityStorageController answers with, from the <see cref="ErrorCode"/> table.
    /// </summary>
    public static class ResponseCode
    {
        /// <summary>
        /// Each entry aliases an ErrorCode value. For example, InvalidArgument is 110 and
        /// ParsingSubtitleFailed is 100, so clients cannot tell an alias from the base code.
        /// </summary>
        public const int ActivityStorageUnknownFormatVideo = ErrorCode.NotVideo;

        public const int ActivityStorageTooMuchVideos = ErrorCode.TooMuchVideos;

        public const int ParsingSubtitleFailed = ErrorCode.BadFileStructure;

        public const int UnknownSubTypeToImport = ErrorCode.UnrecognizedType;

        public const int InvalidArgument = ErrorCode.ArgumentOutOfRange;
    }
}
