/*
 * Typed collection of languages over the shared entity collection base.
 */
namespace TorroZo.Common.Directory;

public class LanguageCollection : BaseEntityCollection<Language>;
