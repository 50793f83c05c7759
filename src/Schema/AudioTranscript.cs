namespace Mosaik.Schema
{
    public class AudioTranscript
    {
    }
}
