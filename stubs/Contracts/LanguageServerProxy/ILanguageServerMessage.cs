// Contract of the IDE's LanguageServerProxy module (the proxy to the language server), written as a stand-in because the module's own assembly can't be had.
namespace LanguageServerProxy.Messages;

/// <summary>What the language-server proxy agent accepts.</summary>
public interface ILanguageServerMessage;
