/*
 * Tag names, each the same text as its field name, used with CompareTag.
 */
namespace torvavan.headshot
{
    public static class Tags
    {
        public static readonly string Player = nameof(Player);
        public static readonly string Floor = nameof(Floor);
        public static readonly string Head = nameof(Head);
    }
}
