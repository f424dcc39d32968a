// Stand-in, not the real thing: the obfuscator's table of hidden values that the
// sources read through `Module.xx<T>(int)` is not part of the sources. Every member
// returns default(T); what needs those values (the e-mail sign-in client
// `SignInMailClient`) does not work. See README, "Stand-ins".
public static class Module
{
    public static T fh<T>(int id) => default(T);
    public static T fi<T>(int id) => default(T);
    public static T fj<T>(int id) => default(T);
    public static T fk<T>(int id) => default(T);
    public static T fl<T>(int id) => default(T);
}
