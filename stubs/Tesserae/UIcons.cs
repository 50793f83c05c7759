// Stand-in for the Tesserae UI library: the interface icons (Flaticon UIcons font, npm @flaticon/flaticon-uicons); only the ones the code names.
namespace Tesserae
{
    public enum UIcons
    {
        A2, AM, AN, AU, Ab, Accounts, Add, AddSymbol, Add_puzzle_1, Ah, AlignCenter, AlignJustify,
        AlignLeft, AlignRight, AngleLeft, AngleRight, AngleSmallLeft, AngleSmallRight, AngleSquareExpand, AngleSrightBold, Angle_Right, Apply, Apps, Aq,
        Ar, Archive, ArrowAlt, ArrowLeft, ArrowRight, ArrowSquareUpRight, ArrowToBottom, ArrowTurnDownLeft, ArrowTurnDownRight, ArrowUpRightFromSquare, Arrow_turn_left, Arrow_up_right_from_square,
        ArrowsSmall, As, At, Aw, BO, Ba, Back, Backward, Ban, Battery0, Bc, Bf,
        Bg, Bh, BilanceScale, Bk, Bold, Bolt, Book, Bot, Box, BoxAlt, Boxicons_regular_download, Briefcase,
        Broadcast2, Browser, Brush, Bs, Bulb, Bullseye, CHECK, CLIP, Ca, Calendar, CalendarCircle, CalendarDay,
        CalendarDays, CalendarLines, CalendarWeek, Cancel_bold, CaretDown, CaretLeft, ChatArrowGrow, Check, CheckCircle, CheckDesignTick, Check_Circle, Checked, Circle_Info, CloseCircle,
        Clear, Clipboard, ClockCircle, CloudDatabase, Code, CodeSimple, Cog, Collaborator, Color, Comment, CommentAlt, CommentPencil,
        Comments, Compress, Computer, Configure, Connect_plug_3, Copy, Cross, CrossSmall, Cross_Circle, DataTransfer, Data_transfer, Database,
        Delete, DeleteRed, DevelopmentDesign, Disk, Document, Document_sidebar, Domain_verification, Download, Earth, Earth_Americas, Edit, EditAlt,
        Edit_Pencil, Educan, EmailAt, Envelope, EnvelopeForward, EnvelopeOpen, EnvelopePlus, Envelopes, Eraser, Expand, Expand_arrows_alt, Eye,
        EyeCrossed, Face_Meh, Face_Smile, FamilyDuplicate, Feather, FiChevronDown, FiCloudUpload, FiDelete, FiEnvelope, FiPeople, FiPx, FiSettings,
        FiTrash, FiUserAdd, File, FileAdd, FileCode, FileExcel, FileMedical, FilePdf, FilePlusDesign, FilePowerpoint, FilePpt, FileWord,
        File_Add, Filter, FilterList, FilterListX, FloppyEdit, FolderArrowUpRight, FolderOpen, Following, Forward, Frequency, Gallery, Gear,
        Gem, Gifts, Global, Globe, Gz, Heart, Home, Hypnosis, Inbox, Info, Italic, J,
        Keybinds, Keyboard, Language, Laugh, Layers, Leave, Left, Link, LinkCopy, Link_alt, List, ListDotHorizontal,
        ListOl, ListUl, List_Timeline, LockMinusDesign, Login, LongArrowRight, MagicWand, MagicWandSparkles, MagicWandSparklesCross, Magnifier, Mailbox, Map,
        MapMarker, Maximize, Memo, MenuBurger, MenuDots, MenuDotsVertical, Merge, Minimize, Minus, MinuscleCircle, Mouse, Mug_Hot,
        NEW_MAIL, NameBadgeSolid, Network, None, Note_Sticky, Notes, OpenInNew, PaperPlaneTopSheet, Paperclip, Pause, PenNib, Pen_Field,
        Pencil, Phone, Picture, Play, Playback_Stop, Plug, PlugDesign, Plus, PlusCircle, PlusSmall, Power, Presentation,
        Privacy_1_a, Profile, Question, Quote, Redo, Reduce_Text, Refresh, Remove, Repeat, ReplyAll, Resize, Resize_width,
        Right, Robot, Rocket, Route, Rss, ScreenCapture, Scroll, Search, SearchAlt, SearchNewspaper, Search_alt, Send,
        Settings, Settings2, SettingsSliders, Settings_Complete, Share, ShareAlt, ShareOff, ShareSquare, Shield, ShieldCheck, Sidebar, SidebarClose,
        Sidebar_Left, Sidebar_Left_All, SignIn, SignOutAlt, Sign_in, Smile, Sparkles, Speedometer, Spellcheck, Spinner, SquareCheck, SquareClose,
        SquareEllipsisVertical, SquareRounded, SquareXmark, Star, Sync, TAKE, Tag, Target, Terminal, TextFont, TextSizeLarge, ThumbsDown,
        ThumbsUp, Thumbs_Up, TicketSimple, TimePast, ToggleOff, ToggleOn, Trash, TrashEmpty, Trash_xmark, TriangleWarning, Trophy, Underline,
        Undo, Unlink, Unlock, Up, UpRightFromSquare, User, UserAddHead2, UserAstronaut, UserHeadset, UserSlash, UserTime, User_Friends,
        User_Remove, Users, Warning, World, Wrap_Text, XmarkSmall, XmarkSmallLight, Zoom_minus, Zoom_plus, _note, bB, bE,
        bH, bQ, bT, ba, bl, block_search, bm, br_trash, bx, cross_circle, e, f,
        fi_br_refresh, fi_rr_duplicate, fi_rr_edit, fi_rr_link_alt, fi_rr_plus, fi_rr_settings_sliders, file_add, folder, fr_info, i, l, q,
        rotate_left, search, settingsCog, subfolder_search, t, trash, xmark
    }
}
