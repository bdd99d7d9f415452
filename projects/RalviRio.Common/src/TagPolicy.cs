/*
 * Holds a fixed allow-list for HTML sanitizing: which tag names are known, which attribute names
 * are allowed on each tag, and what kind of value each allowed attribute carries. The static
 * constructor fills three collections once, through three private register helpers, and nothing
 * writes to them afterwards, so the two public lookups only read. LookupTag answers whether a tag
 * name is known. LookupAttribute first checks that the tag/attribute pair is allowed, then
 * resolves its value kind, preferring an entry for that exact tag and falling back to an entry
 * keyed by a null tag that applies to every tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// All matching is ordinal and case-sensitive, because the sets and the dictionary use default
/// string and Tuple equality. A caller must pass names in the same lower-case form used here, so
/// "HREF" on "A" finds nothing.
/// </summary>
static class TagPolicy {
    /// <summary>
    /// Every tag name handed to any register helper, including tags that appear only as the tag
    /// argument of an attribute line or a value-kind entry.
    /// </summary>
    private static HashSet<string> _tagNames;
    /// <summary>
    /// Allowed (tag, attribute) pairs. A pair missing here makes LookupAttribute return null even
    /// when the attribute name has a value kind, as with "target" or "coords", which appear only in
    /// the kind table.
    /// </summary>
    private static HashSet<Tuple<string, string>> _attributes;
    /// <summary>
    /// Value kind per (tag, attribute) key, where a null tag makes the entry apply to that
    /// attribute on any tag; only "a"/"href" and "img"/"src" use a specific tag. Dictionary.Add
    /// throws on a repeated key, so each key may be registered only once.
    /// </summary>
    private static Dictionary<Tuple<string, string>, TextRunKind> _attributeValueKinds;
    
    /// <summary>
    /// Builds the whole policy on first use of the class. Tags and their attributes are registered
    /// first, one tag block at a time, then the value kinds. The order between the two groups does
    /// not affect lookups, which read both collections only after construction ends. An exception
    /// here, such as a repeated value-kind key, surfaces as a TypeInitializationException and
    /// leaves the class unusable for the rest of the process.
    /// </summary>
    static TagPolicy() {
        // The collections must exist before any register call, since every helper writes into
        // them. Tuple keys compare item by item, so a tuple built later in LookupAttribute with
        // equal strings finds the entry added here.
        _tagNames = new HashSet<string>();
        _attributes = new HashSet<Tuple<string, string>>();
        _attributeValueKinds = new Dictionary<Tuple<string, string>, TextRunKind>();
        // RegisterTag before each block is not strictly needed, because RegisterAttribute also
        // adds the tag name. It keeps the tag listed even if every attribute line of its block is
        // removed. The "a"/"href" pair added below is the only allowed pair that resolves to the
        // hyperlink kind.
        RegisterTag("a");
        RegisterAttribute("a", "class");
        RegisterAttribute("a", "href");
        RegisterAttribute("a", "hreflang");
        RegisterAttribute("a", "id");
        RegisterAttribute("a", "name");
        RegisterAttribute("a", "rel");
        RegisterAttribute("a", "rev");
        RegisterAttribute("a", "shape");
        RegisterAttribute("a", "style");
        RegisterAttribute("a", "type");
        RegisterTag("abbr");
        RegisterAttribute("abbr", "class");
        RegisterAttribute("abbr", "dir");
        RegisterAttribute("abbr", "id");
        RegisterAttribute("abbr", "lang");
        RegisterAttribute("abbr", "style");
        RegisterTag("acronym");
        RegisterAttribute("acronym", "class");
        RegisterAttribute("acronym", "dir");
        RegisterAttribute("acronym", "id");
        RegisterAttribute("acronym", "lang");
        RegisterAttribute("acronym", "style");
        RegisterTag("address");
        RegisterAttribute("address", "class");
        RegisterAttribute("address", "dir");
        RegisterAttribute("address", "disabled");
        RegisterAttribute("address", "id");
        RegisterAttribute("address", "lang");
        RegisterAttribute("address", "style");
        RegisterTag("b");
        RegisterAttribute("b", "class");
        RegisterAttribute("b", "dir");
        RegisterAttribute("b", "id");
        RegisterAttribute("b", "lang");
        RegisterAttribute("b", "style");
        // basefont has no "dir" or "lang" lines, unlike most blocks here, so
        // LookupAttribute("basefont", "dir") returns null even though "dir" has a value kind.
        RegisterTag("basefont");
        RegisterAttribute("basefont", "class");
        RegisterAttribute("basefont", "color");
        RegisterAttribute("basefont", "face");
        RegisterAttribute("basefont", "id");
        RegisterAttribute("basefont", "size");
        RegisterAttribute("basefont", "style");
        RegisterTag("big");
        RegisterAttribute("big", "class");
        RegisterAttribute("big", "dir");
        RegisterAttribute("big", "id");
        RegisterAttribute("big", "lang");
        RegisterAttribute("big", "style");
        RegisterTag("blockquote");
        RegisterAttribute("blockquote", "cite");
        RegisterAttribute("blockquote", "class");
        RegisterAttribute("blockquote", "dir");
        RegisterAttribute("blockquote", "id");
        RegisterAttribute("blockquote", "lang");
        RegisterAttribute("blockquote", "style");
        // The "background" attribute of body has no body-specific kind. It resolves through the
        // null-tag entry to the image kind, while bgcolor, link, text and the other body
        // attributes resolve to Unspecified.
        RegisterTag("body");
        RegisterAttribute("body", "alink");
        RegisterAttribute("body", "background");
        RegisterAttribute("body", "bgcolor");
        RegisterAttribute("body", "bgproperties");
        RegisterAttribute("body", "class");
        RegisterAttribute("body", "id");
        RegisterAttribute("body", "link");
        RegisterAttribute("body", "nowrap");
        RegisterAttribute("body", "style");
        RegisterAttribute("body", "text");
        RegisterAttribute("body", "vlink");
        RegisterTag("br");
        RegisterAttribute("br", "class");
        RegisterAttribute("br", "clear");
        RegisterAttribute("br", "id");
        RegisterAttribute("br", "style");
        RegisterTag("caption");
        RegisterAttribute("caption", "align");
        RegisterAttribute("caption", "class");
        RegisterAttribute("caption", "id");
        RegisterAttribute("caption", "lang");
        RegisterAttribute("caption", "style");
        RegisterAttribute("caption", "valign");
        RegisterTag("center");
        RegisterAttribute("center", "class");
        RegisterAttribute("center", "dir");
        RegisterAttribute("center", "id");
        RegisterAttribute("center", "lang");
        RegisterAttribute("center", "style");
        RegisterTag("cite");
        RegisterAttribute("cite", "class");
        RegisterAttribute("cite", "dir");
        RegisterAttribute("cite", "id");
        RegisterAttribute("cite", "lang");
        RegisterAttribute("cite", "style");
        RegisterTag("code");
        RegisterAttribute("code", "class");
        RegisterAttribute("code", "dir");
        RegisterAttribute("code", "id");
        RegisterAttribute("code", "lang");
        RegisterAttribute("code", "style");
        RegisterTag("col");
        RegisterAttribute("col", "align");
        RegisterAttribute("col", "class");
        RegisterAttribute("col", "id");
        RegisterAttribute("col", "lang");
        RegisterAttribute("col", "span");
        RegisterAttribute("col", "style");
        RegisterAttribute("col", "valign");
        RegisterAttribute("col", "width");
        RegisterTag("colgroup");
        RegisterAttribute("colgroup", "align");
        RegisterAttribute("colgroup", "bgcolor");
        RegisterAttribute("colgroup", "class");
        RegisterAttribute("colgroup", "dir");
        RegisterAttribute("colgroup", "id");
        RegisterAttribute("colgroup", "lang");
        RegisterAttribute("colgroup", "span");
        RegisterAttribute("colgroup", "style");
        RegisterAttribute("colgroup", "valign");
        RegisterAttribute("colgroup", "width");
        RegisterTag("comment");
        RegisterAttribute("comment", "class");
        RegisterAttribute("comment", "data");
        RegisterAttribute("comment", "dir");
        RegisterAttribute("comment", "id");
        RegisterAttribute("comment", "lang");
        RegisterAttribute("comment", "style");
        RegisterTag("dd");
        RegisterAttribute("dd", "class");
        RegisterAttribute("dd", "dir");
        RegisterAttribute("dd", "id");
        RegisterAttribute("dd", "lang");
        RegisterAttribute("dd", "style");
        RegisterTag("del");
        RegisterAttribute("del", "cite");
        RegisterAttribute("del", "class");
        RegisterAttribute("del", "datetime");
        RegisterAttribute("del", "dir");
        RegisterAttribute("del", "id");
        RegisterAttribute("del", "lang");
        RegisterAttribute("del", "style");
        RegisterTag("dfn");
        RegisterAttribute("dfn", "class");
        RegisterAttribute("dfn", "dir");
        RegisterAttribute("dfn", "id");
        RegisterAttribute("dfn", "lang");
        RegisterAttribute("dfn", "style");
        RegisterTag("dir");
        RegisterAttribute("dir", "class");
        RegisterAttribute("dir", "dir");
        RegisterAttribute("dir", "id");
        RegisterAttribute("dir", "lang");
        RegisterAttribute("dir", "style");
        RegisterAttribute("dir", "type");
        RegisterTag("div");
        RegisterAttribute("div", "align");
        RegisterAttribute("div", "class");
        RegisterAttribute("div", "dir");
        RegisterAttribute("div", "id");
        RegisterAttribute("div", "lang");
        RegisterAttribute("div", "nowrap");
        RegisterAttribute("div", "style");
        RegisterTag("dl");
        RegisterAttribute("dl", "class");
        RegisterAttribute("dl", "compact");
        RegisterAttribute("dl", "dir");
        RegisterAttribute("dl", "id");
        RegisterAttribute("dl", "lang");
        RegisterAttribute("dl", "style");
        RegisterTag("dt");
        RegisterAttribute("dt", "class");
        RegisterAttribute("dt", "dir");
        RegisterAttribute("dt", "id");
        RegisterAttribute("dt", "lang");
        RegisterAttribute("dt", "style");
        RegisterAttribute("dt", "nowrap");
        RegisterTag("em");
        RegisterAttribute("em", "class");
        RegisterAttribute("em", "dir");
        RegisterAttribute("em", "id");
        RegisterAttribute("em", "lang");
        RegisterAttribute("em", "style");
        RegisterTag("fieldset");
        RegisterAttribute("fieldset", "align");
        RegisterAttribute("fieldset", "class");
        RegisterAttribute("fieldset", "dir");
        RegisterAttribute("fieldset", "id");
        RegisterAttribute("fieldset", "lang");
        RegisterAttribute("fieldset", "style");
        // The color, face and size attributes of font resolve to Unspecified through their
        // null-tag entries. Among this block only "style" maps to the style kind.
        RegisterTag("font");
        RegisterAttribute("font", "class");
        RegisterAttribute("font", "color");
        RegisterAttribute("font", "dir");
        RegisterAttribute("font", "face");
        RegisterAttribute("font", "id");
        RegisterAttribute("font", "lang");
        RegisterAttribute("font", "size");
        RegisterAttribute("font", "style");
        RegisterTag("h1");
        RegisterAttribute("h1", "align");
        RegisterAttribute("h1", "class");
        RegisterAttribute("h1", "dir");
        RegisterAttribute("h1", "id");
        RegisterAttribute("h1", "lang");
        RegisterAttribute("h1", "style");
        RegisterTag("h2");
        RegisterAttribute("h2", "align");
        RegisterAttribute("h2", "class");
        RegisterAttribute("h2", "dir");
        RegisterAttribute("h2", "id");
        RegisterAttribute("h2", "lang");
        RegisterAttribute("h2", "style");
        RegisterTag("h3");
        RegisterAttribute("h3", "align");
        RegisterAttribute("h3", "class");
        RegisterAttribute("h3", "dir");
        RegisterAttribute("h3", "id");
        RegisterAttribute("h3", "lang");
        RegisterAttribute("h3", "style");
        RegisterTag("h4");
        RegisterAttribute("h4", "align");
        RegisterAttribute("h4", "class");
        RegisterAttribute("h4", "dir");
        RegisterAttribute("h4", "id");
        RegisterAttribute("h4", "lang");
        RegisterAttribute("h4", "style");
        RegisterTag("h5");
        RegisterAttribute("h5", "align");
        RegisterAttribute("h5", "class");
        RegisterAttribute("h5", "dir");
        RegisterAttribute("h5", "id");
        RegisterAttribute("h5", "lang");
        RegisterAttribute("h5", "style");
        RegisterTag("h6");
        RegisterAttribute("h6", "align");
        RegisterAttribute("h6", "class");
        RegisterAttribute("h6", "dir");
        RegisterAttribute("h6", "id");
        RegisterAttribute("h6", "lang");
        RegisterAttribute("h6", "style");
        RegisterTag("hr");
        RegisterAttribute("hr", "align");
        RegisterAttribute("hr", "class");
        RegisterAttribute("hr", "color");
        RegisterAttribute("hr", "dir");
        RegisterAttribute("hr", "id");
        RegisterAttribute("hr", "lang");
        RegisterAttribute("hr", "size");
        RegisterAttribute("hr", "style");
        RegisterAttribute("hr", "width");
        RegisterTag("i");
        RegisterAttribute("i", "class");
        RegisterAttribute("i", "dir");
        RegisterAttribute("i", "id");
        RegisterAttribute("i", "lang");
        RegisterAttribute("i", "style");
        // Of img's attributes only "src" maps to the image kind, through the img-specific entry.
        // "style" maps to the style kind through the null-tag entry, and the rest map to
        // Unspecified.
        RegisterTag("img");
        RegisterAttribute("img", "align");
        RegisterAttribute("img", "alt");
        RegisterAttribute("img", "border");
        RegisterAttribute("img", "class");
        RegisterAttribute("img", "dir");
        RegisterAttribute("img", "height");
        RegisterAttribute("img", "hspace");
        RegisterAttribute("img", "id");
        RegisterAttribute("img", "ismap");
        RegisterAttribute("img", "lang");
        RegisterAttribute("img", "longdesc");
        RegisterAttribute("img", "name");
        RegisterAttribute("img", "src");
        RegisterAttribute("img", "style");
        RegisterAttribute("img", "usemap");
        RegisterAttribute("img", "vspace");
        RegisterAttribute("img", "width");
        RegisterTag("ins");
        RegisterAttribute("ins", "cite");
        RegisterAttribute("ins", "class");
        RegisterAttribute("ins", "datetime");
        RegisterAttribute("ins", "dir");
        RegisterAttribute("ins", "id");
        RegisterAttribute("ins", "lang");
        RegisterAttribute("ins", "style");
        RegisterTag("kbd");
        RegisterAttribute("kbd", "class");
        RegisterAttribute("kbd", "dir");
        RegisterAttribute("kbd", "id");
        RegisterAttribute("kbd", "lang");
        RegisterAttribute("kbd", "style");
        // "for" is allowed only on label. It resolves to Unspecified through its null-tag entry.
        RegisterTag("label");
        RegisterAttribute("label", "class");
        RegisterAttribute("label", "dir");
        RegisterAttribute("label", "for");
        RegisterAttribute("label", "id");
        RegisterAttribute("label", "lang");
        RegisterAttribute("label", "style");
        RegisterTag("legend");
        RegisterAttribute("legend", "align");
        RegisterAttribute("legend", "class");
        RegisterAttribute("legend", "dir");
        RegisterAttribute("legend", "id");
        RegisterAttribute("legend", "lang");
        RegisterAttribute("legend", "style");
        RegisterTag("li");
        RegisterAttribute("li", "class");
        RegisterAttribute("li", "dir");
        RegisterAttribute("li", "id");
        RegisterAttribute("li", "lang");
        RegisterAttribute("li", "style");
        RegisterAttribute("li", "type");
        RegisterAttribute("li", "value");
        RegisterTag("listing");
        RegisterAttribute("listing", "class");
        RegisterAttribute("listing", "dir");
        RegisterAttribute("listing", "id");
        RegisterAttribute("listing", "lang");
        RegisterAttribute("listing", "style");
        RegisterTag("map");
        RegisterAttribute("map", "class");
        RegisterAttribute("map", "dir");
        RegisterAttribute("map", "id");
        RegisterAttribute("map", "lang");
        RegisterAttribute("map", "name");
        RegisterAttribute("map", "style");
        RegisterTag("nobr");
        RegisterAttribute("nobr", "class");
        RegisterAttribute("nobr", "dir");
        RegisterAttribute("nobr", "height");
        RegisterAttribute("nobr", "id");
        RegisterAttribute("nobr", "lang");
        RegisterAttribute("nobr", "style");
        RegisterTag("ol");
        RegisterAttribute("ol", "class");
        RegisterAttribute("ol", "compact");
        RegisterAttribute("ol", "dir");
        RegisterAttribute("ol", "id");
        RegisterAttribute("ol", "lang");
        RegisterAttribute("ol", "start");
        RegisterAttribute("ol", "style");
        RegisterAttribute("ol", "type");
        RegisterTag("p");
        RegisterAttribute("p", "align");
        RegisterAttribute("p", "class");
        RegisterAttribute("p", "dir");
        RegisterAttribute("p", "id");
        RegisterAttribute("p", "lang");
        RegisterAttribute("p", "style");
        RegisterTag("pre");
        RegisterAttribute("pre", "class");
        RegisterAttribute("pre", "dir");
        RegisterAttribute("pre", "id");
        RegisterAttribute("pre", "lang");
        RegisterAttribute("pre", "style");
        RegisterTag("s");
        RegisterAttribute("s", "class");
        RegisterAttribute("s", "dir");
        RegisterAttribute("s", "id");
        RegisterAttribute("s", "lang");
        RegisterAttribute("s", "style");
        RegisterTag("samp");
        RegisterAttribute("samp", "class");
        RegisterAttribute("samp", "dir");
        RegisterAttribute("samp", "id");
        RegisterAttribute("samp", "lang");
        RegisterAttribute("samp", "style");
        RegisterTag("small");
        RegisterAttribute("small", "class");
        RegisterAttribute("small", "dir");
        RegisterAttribute("small", "id");
        RegisterAttribute("small", "lang");
        RegisterAttribute("small", "style");
        RegisterTag("span");
        RegisterAttribute("span", "class");
        RegisterAttribute("span", "dir");
        RegisterAttribute("span", "disabled");
        RegisterAttribute("span", "id");
        RegisterAttribute("span", "lang");
        RegisterAttribute("span", "style");
        RegisterTag("strike");
        RegisterAttribute("strike", "class");
        RegisterAttribute("strike", "dir");
        RegisterAttribute("strike", "id");
        RegisterAttribute("strike", "lang");
        RegisterAttribute("strike", "style");
        RegisterTag("strong");
        RegisterAttribute("strong", "class");
        RegisterAttribute("strong", "dir");
        RegisterAttribute("strong", "id");
        RegisterAttribute("strong", "lang");
        RegisterAttribute("strong", "style");
        RegisterTag("sub");
        RegisterAttribute("sub", "class");
        RegisterAttribute("sub", "dir");
        RegisterAttribute("sub", "id");
        RegisterAttribute("sub", "lang");
        RegisterAttribute("sub", "style");
        RegisterTag("sup");
        RegisterAttribute("sup", "class");
        RegisterAttribute("sup", "dir");
        RegisterAttribute("sup", "id");
        RegisterAttribute("sup", "lang");
        RegisterAttribute("sup", "style");
        RegisterTag("table");
        RegisterAttribute("table", "align");
        RegisterAttribute("table", "bgcolor");
        RegisterAttribute("table", "border");
        RegisterAttribute("table", "bordercolor");
        RegisterAttribute("table", "cellpadding");
        RegisterAttribute("table", "cellspacing");
        RegisterAttribute("table", "class");
        RegisterAttribute("table", "cols");
        RegisterAttribute("table", "dir");
        RegisterAttribute("table", "frame");
        RegisterAttribute("table", "height");
        RegisterAttribute("table", "id");
        RegisterAttribute("table", "lang");
        RegisterAttribute("table", "rules");
        RegisterAttribute("table", "style");
        RegisterAttribute("table", "summary");
        RegisterAttribute("table", "width");
        RegisterTag("tbody");
        RegisterAttribute("tbody", "align");
        RegisterAttribute("tbody", "bgcolor");
        RegisterAttribute("tbody", "ch");
        RegisterAttribute("tbody", "choff");
        RegisterAttribute("tbody", "class");
        RegisterAttribute("tbody", "cols");
        RegisterAttribute("tbody", "dir");
        RegisterAttribute("tbody", "id");
        RegisterAttribute("tbody", "lang");
        RegisterAttribute("tbody", "style");
        RegisterAttribute("tbody", "valign");
        // Keys pair the exact tag with the attribute, so allowing "colspan" here says nothing
        // about "colspan" on tr, which has no such line. Each tag needs its own RegisterAttribute
        // line for every attribute it keeps.
        RegisterTag("td");
        RegisterAttribute("td", "abbr");
        RegisterAttribute("td", "align");
        RegisterAttribute("td", "axis");
        RegisterAttribute("td", "bgcolor");
        RegisterAttribute("td", "bordercolor");
        RegisterAttribute("td", "ch");
        RegisterAttribute("td", "choff");
        RegisterAttribute("td", "class");
        RegisterAttribute("td", "colspan");
        RegisterAttribute("td", "datafld");
        RegisterAttribute("td", "dir");
        RegisterAttribute("td", "headers");
        RegisterAttribute("td", "height");
        RegisterAttribute("td", "id");
        RegisterAttribute("td", "lang");
        RegisterAttribute("td", "nowrap");
        RegisterAttribute("td", "scope");
        RegisterAttribute("td", "style");
        RegisterAttribute("td", "width");
        RegisterAttribute("td", "valign");
        // textarea keeps its name, rows, cols, readonly and wrap attributes. All of them resolve
        // to Unspecified.
        RegisterTag("textarea");
        RegisterAttribute("textarea", "class");
        RegisterAttribute("textarea", "cols");
        RegisterAttribute("textarea", "dir");
        RegisterAttribute("textarea", "id");
        RegisterAttribute("textarea", "lang");
        RegisterAttribute("textarea", "name");
        RegisterAttribute("textarea", "readonly");
        RegisterAttribute("textarea", "rows");
        RegisterAttribute("textarea", "style");
        RegisterAttribute("textarea", "wrap");
        RegisterTag("tfoot");
        RegisterAttribute("tfoot", "bgcolor");
        RegisterAttribute("tfoot", "ch");
        RegisterAttribute("tfoot", "choff");
        RegisterAttribute("tfoot", "class");
        RegisterAttribute("tfoot", "cols");
        RegisterAttribute("tfoot", "dir");
        RegisterAttribute("tfoot", "id");
        RegisterAttribute("tfoot", "lang");
        RegisterAttribute("tfoot", "style");
        RegisterAttribute("tfoot", "valign");
        RegisterTag("th");
        RegisterAttribute("th", "abbr");
        RegisterAttribute("th", "axis");
        RegisterAttribute("th", "bgcolor");
        RegisterAttribute("th", "bordercolor");
        RegisterAttribute("th", "ch");
        RegisterAttribute("th", "choff");
        RegisterAttribute("th", "class");
        RegisterAttribute("th", "colspan");
        RegisterAttribute("th", "datafld");
        RegisterAttribute("th", "dir");
        RegisterAttribute("th", "headers");
        RegisterAttribute("th", "height");
        RegisterAttribute("th", "id");
        RegisterAttribute("th", "lang");
        RegisterAttribute("th", "nowrap");
        RegisterAttribute("th", "scope");
        RegisterAttribute("th", "style");
        RegisterAttribute("th", "width");
        RegisterAttribute("th", "valign");
        RegisterTag("thead");
        RegisterAttribute("thead", "bgcolor");
        RegisterAttribute("thead", "ch");
        RegisterAttribute("thead", "choff");
        RegisterAttribute("thead", "class");
        RegisterAttribute("thead", "cols");
        RegisterAttribute("thead", "dir");
        RegisterAttribute("thead", "id");
        RegisterAttribute("thead", "lang");
        RegisterAttribute("thead", "style");
        RegisterAttribute("thead", "valign");
        // This tfoot block repeats the one above. HashSet.Add returns false for an item already
        // present, so the second registration leaves both sets unchanged.
        RegisterTag("tfoot");
        RegisterAttribute("tfoot", "bgcolor");
        RegisterAttribute("tfoot", "ch");
        RegisterAttribute("tfoot", "choff");
        RegisterAttribute("tfoot", "class");
        RegisterAttribute("tfoot", "cols");
        RegisterAttribute("tfoot", "dir");
        RegisterAttribute("tfoot", "id");
        RegisterAttribute("tfoot", "lang");
        RegisterAttribute("tfoot", "style");
        RegisterAttribute("tfoot", "valign");
        RegisterTag("title");
        RegisterAttribute("title", "class");
        RegisterAttribute("title", "dir");
        RegisterAttribute("title", "id");
        RegisterAttribute("title", "lang");
        RegisterAttribute("title", "style");
        RegisterTag("tr");
        RegisterAttribute("tr", "align");
        RegisterAttribute("tr", "bgcolor");
        RegisterAttribute("tr", "bordercolor");
        RegisterAttribute("tr", "class");
        RegisterAttribute("tr", "dir");
        RegisterAttribute("tr", "height");
        RegisterAttribute("tr", "id");
        RegisterAttribute("tr", "lang");
        RegisterAttribute("tr", "style");
        RegisterAttribute("tr", "width");
        RegisterAttribute("tr", "valign");
        RegisterTag("tt");
        RegisterAttribute("tt", "class");
        RegisterAttribute("tt", "dir");
        RegisterAttribute("tt", "id");
        RegisterAttribute("tt", "lang");
        RegisterAttribute("tt", "style");
        RegisterTag("u");
        RegisterAttribute("u", "class");
        RegisterAttribute("u", "dir");
        RegisterAttribute("u", "id");
        RegisterAttribute("u", "lang");
        RegisterAttribute("u", "style");
        RegisterTag("ul");
        RegisterAttribute("ul", "class");
        RegisterAttribute("ul", "dir");
        RegisterAttribute("ul", "id");
        RegisterAttribute("ul", "lang");
        RegisterAttribute("ul", "style");
        RegisterAttribute("ul", "type");
        RegisterTag("var");
        RegisterAttribute("var", "class");
        RegisterAttribute("var", "dir");
        RegisterAttribute("var", "id");
        RegisterAttribute("var", "lang");
        RegisterAttribute("var", "style");
        // Value kinds follow, one per attribute name, and most use a null tag so they apply on
        // every tag. Names here that never appear in an allowed pair, such as "content",
        // "frameborder", "nohref" and "urn", never reach a caller, because LookupAttribute checks
        // the allow-list first.
        RegisterAttributeValueKind(null, "abbr", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "align", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "alink", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "alt", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "axis", TextRunKind.Unspecified);
        // The image kind on a null tag covers "background" on every tag. body is the only block
        // that allows it, so in practice only body's background reaches this entry.
        RegisterAttributeValueKind(null, "background", TextRunKind.Image);
        RegisterAttributeValueKind(null, "bgcolor", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "bgproperties", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "border", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "bordercolor", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "cellpadding", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "cellspacing", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "ch", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "choff", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "cite", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "class", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "clear", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "color", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "cols", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "colspan", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "compact", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "content", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "coords", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "data", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "datafld", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "datetime", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "dir", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "disabled", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "face", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "for", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "frame", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "frameborder", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "framespacing", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "headers", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "height", TextRunKind.Unspecified);
        // This is a tag-specific key, so only ("a", "href") gets the hyperlink kind. An href on
        // any other tag would look up (null, "href"), which is not registered, and would resolve
        // to null even if the pair were allowed.
        RegisterAttributeValueKind("a", "href", TextRunKind.Hyperlink);
        RegisterAttributeValueKind(null, "hreflang", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "hspace", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "id", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "ismap", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "lang", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "link", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "longdesc", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "name", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "nohref", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "nowrap", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "readonly", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "rel", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "rev", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "rows", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "rules", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "scope", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "shape", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "size", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "span", TextRunKind.Unspecified);
        // Like href, "src" is keyed to img alone. LookupAttribute("img", "src") matches this entry
        // directly and returns the image kind without trying the fallback.
        RegisterAttributeValueKind("img", "src", TextRunKind.Image);
        RegisterAttributeValueKind(null, "start", TextRunKind.Unspecified);
        // This null-tag entry covers the "style" attribute in every tag block above. For example,
        // LookupAttribute("span", "style") misses ("span", "style") in the kind table and falls
        // back to this entry, returning the style kind.
        RegisterAttributeValueKind(null, "style", TextRunKind.Style);
        RegisterAttributeValueKind(null, "summary", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "target", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "text", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "type", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "urn", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "usemap", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "valign", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "value", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "vlink", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "vspace", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "width", TextRunKind.Unspecified);
        RegisterAttributeValueKind(null, "wrap", TextRunKind.Unspecified);
    }
    
    /// <summary>
    /// Adds a tag to the known set. Adding a name that is already present changes nothing.
    /// </summary>
    private static void RegisterTag(string tagName) {
        _tagNames.Add(tagName);
    }
    
    /// <summary>
    /// Records one allowed pair and also makes the tag known, so LookupTag succeeds for any tag
    /// that has at least one attribute line.
    /// </summary>
    private static void RegisterAttribute(string tagName, string attrName) {
        _tagNames.Add(tagName);
        _attributes.Add(new Tuple<string, string>(tagName, attrName));
    }
    
    /// <summary>
    /// Uses Dictionary.Add, so registering the same (tag, attribute) key twice throws
    /// ArgumentException during static initialization. The same attribute name with a different tag
    /// is a different key and does not clash. The tag argument is also added to the known tag set.
    /// </summary>
    private static void RegisterAttributeValueKind(string tagName, string attrName, TextRunKind attrValueKind) {
        _tagNames.Add(tagName);
        _attributeValueKinds.Add(new Tuple<string, string>(tagName, attrName), attrValueKind);
    }
    
    /// <summary>
    /// Exact membership test against every tag name gathered by the constructor. For example,
    /// "table" gives true, while "script" and "TABLE" give false.
    /// </summary>
    public static bool LookupTag(string name) {
        return _tagNames.Contains(name);
    }
    
    /// <summary>
    /// Returns the value kind of an allowed attribute on the given tag, or null when no value kind
    /// is found. One call both checks the allow-list and classifies the value.
    /// </summary>
    public static TextRunKind? LookupAttribute(string name, string attrName) {
        // The allow-list is checked first, so the kind table alone never admits an attribute. For
        // example, ("a", "onclick") fails here and returns null at once.
        if (_attributes.Contains(new Tuple<string, string>(name, attrName))) {
            TextRunKind result;
            // The tag-specific key is tried before the null-tag wildcard, and || short-circuits,
            // so the fallback runs only when the first lookup misses. Trace: ("body",
            // "background") misses ("body", "background") but hits (null, "background") and yields
            // Image. ("a", "href") hits ("a", "href") directly and yields Hyperlink.
            if (_attributeValueKinds.TryGetValue(new Tuple<string, string>(name, attrName), out result)
                || _attributeValueKinds.TryGetValue(new Tuple<string, string>(null, attrName), out result)) {
                return result;
            }
        }
        // Reached both for pairs that are not allowed and for allowed pairs that have neither a
        // tag-specific nor a wildcard kind. A caller cannot tell these two cases apart from the
        // result.
        return null;
    }
}
