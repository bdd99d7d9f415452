// Other names the first commit gives the common helpers (one class each; these names point at it).
global using TextNormalizer = global::StringNormalizer;
global using StreamCopier = global::StreamHelper;
