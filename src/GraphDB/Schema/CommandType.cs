/*
 * Lists the kinds of command, from system and program launches to AI assistant.
 */
namespace GraphDB.Schema
{
    public enum CommandType
    {
        System,
        Program,
        App,
        SendEmail,
        OpenFolder,
        SearchTemplate,
        NewNote,
        AIAssistant,
    }
}
