namespace Common.NetStandard.RubiconInterface
{
    /// <summary>
    /// Replacements for a <see cref="TranslatableString"/> that name one thing: the translation
    /// refers to it as "subject".
    /// </summary>
    public record Subject<T>(T subject);
}
