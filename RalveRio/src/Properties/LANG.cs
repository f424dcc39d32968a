namespace RalveRio.Properties.Language
{
    /// <summary>
    /// Keys of the Android program's texts in LocService.
    /// </summary>
    public static class LANG
    {
        public const string Man_2_WinGlove = nameof(Man_2_WinGlove);
        public const string Man_4_WinGlove = nameof(Man_4_WinGlove);
        public const string Man_5_WinGlove = nameof(Man_5_WinGlove);
        public const string Man_Header_1 = nameof(Man_Header_1);
        public const string Man_Header_2 = nameof(Man_Header_2);
        public const string Man_Header_3 = nameof(Man_Header_3);
        public const string Man_Header_4 = nameof(Man_Header_4);
        public const string Man_Header_5 = nameof(Man_Header_5);
        public const string Man_Header_7 = nameof(Man_Header_7);
        public const string Man_Text_1 = nameof(Man_Text_1);
        public const string Man_Text_2 = nameof(Man_Text_2);
        public const string Man_Text_3 = nameof(Man_Text_3);
        public const string Man_Text_4 = nameof(Man_Text_4);
        public const string Man_Text_5 = nameof(Man_Text_5);
        public const string Man_Text_7 = nameof(Man_Text_7);
        public const string MsgConfirm = nameof(MsgConfirm);
        public const string NO = nameof(NO);
        public const string PSR_ExitWithoutSavingDetails = nameof(PSR_ExitWithoutSavingDetails);
        public const string PSR_SaveResultDetails = nameof(PSR_SaveResultDetails);
        public const string YES = nameof(YES);
    }
}
