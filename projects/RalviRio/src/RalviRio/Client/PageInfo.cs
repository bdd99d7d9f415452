/*
 * Pairs a page type with an optional argument array; the type-only constructor leaves Args null,
 * so callers must handle null.
 */
using System;

namespace RalviRio.Client
{
  public class PageInfo
  {
    private Type _type;
    private object[] _args;

    public PageInfo(Type type)
    {
      _type = type;
      _args = null;
    }

    public PageInfo(Type type, params object[] args)
    {
      _type = type;
      _args = args;
    }

    public Type Type
    {
      get { return _type; }
    }

    public object[] Args
    {
      get { return _args; }
    }
  }
}
