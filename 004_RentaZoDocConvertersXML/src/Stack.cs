using System;
using System.Collections.Generic;
using System.Text;

namespace RentaZo.DocConverters.XML
{
  class StackEntry
  {
    String name;
    int line;
    int column;
    /// <summary>
    /// WS handling settings the tag itself had defined.
    /// </summary>
    WSHandlingType structuralWSHandling;
    String context = "";
    String comment = "";
    bool breakSegmentAtNewLineIfTagIsWsPreserve;

    public String Name
    {
      get { return this.name; }
    }

    public int Line
    {
      get { return this.line; }
    }

    public int Column
    {
      get { return this.column; }
    }

    public String Context
    {
      get { return this.context; }
      set { this.context = value; }
    }

    public String Comment
    {
      get { return this.comment; }
      set { this.comment = value; }
    }

    public WSHandlingType StructuralWSHandling
    {
      get { return structuralWSHandling; }
      set { structuralWSHandling = value; }
    }

    public bool BreakSegmentAtNewLineIfTagIsWsPreserve
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return breakSegmentAtNewLineIfTagIsWsPreserve; }
      [System.Diagnostics.DebuggerStepThrough]
      set { breakSegmentAtNewLineIfTagIsWsPreserve = value; }
    }

    /// <summary>
    /// Gives the wshandlingtype of the top element.
    /// If there's an inline element, that gives WS handling.
    /// If not, structural.
    /// The inline stack object takes care of initializing and properly leaving inherit
    /// unresolved.
    /// </summary>
    public WSHandlingType WSHandling
    {
      get 
      {
        if (inlineWSStack.Count == 0)
          return structuralWSHandling;
        return inlineWSStack[inlineWSStack.Count - 1].type;
      }
    }

    private class InlineWSEntry
    {
      public string name;
      public WSHandlingType type;
    }
    private List<InlineWSEntry> inlineWSStack = new List<InlineWSEntry>();


    public StackEntry(String name, int line, int column)
    {
      this.name = name;
      this.line = line;
      this.column = column;
    }

    public override string ToString()
    {
      return name + " Ln: " + line.ToString() + " Col: " + column.ToString();
    }

    /// <summary>
    /// Inherit resolves at push time against what is currently in effect, so later changes to an
    /// outer entry do not alter it.
    /// </summary>
    internal void AddInlineWSHandling(String name, WSHandlingType type)
    {
      InlineWSEntry newentry = new InlineWSEntry();
      switch(type)
      {
        case WSHandlingType.Inherit:
          // WSHandling is the innermost inline entry, or the structural setting when there is none.
          newentry.type = WSHandling;
          break;
        case WSHandlingType.Preserve:
        case WSHandlingType.Normalize:
          newentry.type = type;
          break;
        // Any other value leaves the entry's type at the enum default.
        default:
          break;
      }
      newentry.name = name;
      inlineWSStack.Add(newentry);
    }

    /// <summary>
    /// Unwinds to the innermost entry with this name, also dropping unclosed entries above it. When
    /// the name is absent the whole inline stack empties. Returns true once none are left.
    /// </summary>
    internal bool PopInlineWSHandling(String name)
    {
      while (inlineWSStack.Count > 0 && inlineWSStack[inlineWSStack.Count-1].name != name)
        inlineWSStack.RemoveAt(inlineWSStack.Count - 1);
      if (inlineWSStack.Count > 0 && inlineWSStack[inlineWSStack.Count - 1].name == name)
        inlineWSStack.RemoveAt(inlineWSStack.Count - 1);
      return inlineWSStack.Count == 0;
    }

    public bool IsStructuralContent
    {
      get
      {
        return inlineWSStack.Count == 0;
      }
    }
  }

  public class Stack
  {
    private List<StackEntry> stack = new List<StackEntry>();
    private String baseContext = "";
    private String baseComment = "";
    private WSHandlingType baseWSHandling;
    private bool normalize;
    private string dummytagname;

    /// <summary>
    /// We won't preserve stray parts of content, so it's not enough to say "Preserve" baseWSHandling,
    /// we just want content and add tags if needed.
    /// </summary>
    /// <param name="baseWSHandling"></param>
    public Stack(WSHandlingType baseWSHandling, bool normalize)
    {
      this.baseWSHandling = baseWSHandling;
      this.normalize = normalize;
    }

    /// <summary>
    /// The dummy tag doesn't count.
    /// </summary>
    public int Count
    {
      get
      {
        // The dummy tag can only be the bottom entry, since it is pushed only onto an empty stack.
        if (stack.Count > 0)
          if (stack[0].Name == dummytagname)
            return stack.Count - 1;
        return stack.Count;
      }
    }

    public String TopTagName
    {
      get
      {
        if (stack.Count > 0)
          return stack[stack.Count - 1].Name;
        return null;
      }
    }

    public int TopTagLine
    {
      get
      {
        if (stack.Count > 0)
          return stack[stack.Count - 1].Line;
        return 0;
      }
    }

    public int TopTagColumn
    {
      get
      {
        if (stack.Count > 0)
          return stack[stack.Count - 1].Column;
        return 0;
      }
    }

    /// <summary>
    /// The "closest" context is the one the content will be in. The rest are to be used for tags.
    /// If there is a context in a top element and it's empty in the bottom, propagate the bottom's 
    /// and use it for content.
    /// </summary>
    public String Context
    {
      get
      {
        if (stack.Count == 0)
          return baseContext;
        // Innermost non-empty context wins; an entry without one falls through to its ancestors.
        // The base context is used only when the stack is empty.
        for (int i = stack.Count - 1; i >= 0; --i)
          if (!String.IsNullOrEmpty(stack[i].Context))
            return stack[i].Context;
        return "";
      }
    }

    public String Comment
    {
      get
      {
        // With entries on the stack the base comment is not included, even if it was set earlier.
        if (stack.Count == 0)
          return baseComment;
        StringBuilder retval = new StringBuilder();
        // use all comments, in order
        for (int i = 0; i < stack.Count; ++i)
          if (!String.IsNullOrEmpty(stack[i].Comment))
            retval.Append(stack[i].Comment + Environment.NewLine);
        return retval.ToString();
      }
    }

    public bool BreakSegmentAtNewLineIfTagIsWsPreserve
    {
      get
      {
        if (stack.Count == 0)
          return false;
        // the content is always in the top tag
        return stack[stack.Count - 1].BreakSegmentAtNewLineIfTagIsWsPreserve;
      }
    }

    /// <summary>
    /// If there is no normalize, then Inherit has no meaning.
    /// Then set it to Preserved.
    /// Else we gather the wshandling settings on the stack.
    /// </summary>
    public WSHandlingType WSHandlingType
    {
      get
      {
        WSHandlingType retval = WSHandlingType.Inherit;
        if (!normalize)
          retval = WSHandlingType.Preserve;
        else if (stack.Count == 0)
        {
          retval = baseWSHandling;
        }
        else
          retval = stack[stack.Count - 1].WSHandling;
        // Inherit should be resolved by Push and AddInlineWSHandling before it gets here; reaching
        // it is reported as a noncritical error but the value is still returned.
        if (retval == WSHandlingType.Inherit)
        {
          RentaZo.Common.AsyncProcessingBase.ProcessingNoncriticalException.Throw("Inherit as a wshandlingtype is not valid");
        }
        return retval;
      }
    }


    /// <summary>
    /// The inline wshandling is tag-relative. Not word relative.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="type"></param>
    public void PushInlineWSHandling(String name, WSHandlingType type)
    {
      // Inline handling outside any tag needs an entry to hang on, so a placeholder tag is pushed.
      // It goes through Push, so its Inherit resolves to Preserve or to the base handling.
      if (stack.Count == 0)
      {
        // The inline WS handling is tag-relative, so put the 
        // handling info on a tag. It doesn't contain anything.
        // dummy: it is removed when its inline WS handling entries are all popped.
        dummytagname = Guid.Empty.ToString();
        Push(dummytagname, 0, 0, WSHandlingType.Inherit, false);
      }
      stack[stack.Count - 1].AddInlineWSHandling(name, type);
    }

    public void PopInlineWSHandling(String name)
    {
      if (stack.Count > 0)
      {
        if (stack[stack.Count - 1].PopInlineWSHandling(name))
        {
          // Once its last inline entry is gone the placeholder is removed; a real tag stays until
          // Pop.
          if (stack[stack.Count - 1].Name == dummytagname)
            stack.RemoveAt(stack.Count - 1);
        }
      }
    }

    public void Push(String name, int line, int column, WSHandlingType wstype, bool breakSegmentAtNewLine)
    {
      StackEntry newentry = new StackEntry(name, line, column);
      newentry.BreakSegmentAtNewLineIfTagIsWsPreserve = breakSegmentAtNewLine;
      switch (wstype)
      {
        // Structural Inherit takes the parent's structural handling, ignoring any inline handling
        // the parent has open.
        case WSHandlingType.Inherit:
          // Inherit has no real meaning in case of normalize is not checked.
          if (!normalize)
            newentry.StructuralWSHandling = WSHandlingType.Preserve;
          else if (stack.Count == 0)
          {
            newentry.StructuralWSHandling = baseWSHandling;
          }
          else
            newentry.StructuralWSHandling = stack[stack.Count - 1].StructuralWSHandling;
          break;
        case WSHandlingType.Preserve:
        case WSHandlingType.Normalize:
          newentry.StructuralWSHandling = wstype;
          break;
        // Other values leave StructuralWSHandling at the enum default.
        default:
          break;
      }
      stack.Add(newentry);
    }

    public void Pop()
    {
      // Uses Count, which leaves out the placeholder, so a stack holding only the placeholder is
      // not popped.
      if (this.Count > 0)
        stack.RemoveAt(stack.Count - 1);
    }

    /// <summary>
    /// Assign a context to the content.
    /// If the top element already has a context, the content uses the new one.
    /// (For the next segment a new context will be used, we won't use them for tags.)
    /// 
    /// Returns true if no context was set before.
    /// 
    /// If the stack is empty, use the base context.
    /// </summary>
    /// <param name="context"></param>
    public bool SetContextForContent(string context)
    {
      // Checks the effective context, inherited ones included, before writing; so the result is
      // false when any ancestor already has a context.
      bool retval = String.IsNullOrEmpty(Context);

      if (stack.Count == 0)
        this.baseContext = context;
      else
        stack[stack.Count - 1].Context = context;

      return retval;
    }

    /// <summary>
    /// Assigns the context to the parent and the top level two entries.
    /// </summary>
    /// <param name="context"></param>
    /// <returns>True if no context was set before.</returns>
    public bool SetContextForContentAndSibling(string context)
    {
      bool retval = String.IsNullOrEmpty(Context);

      if (stack.Count == 0)
      {
        this.baseContext = context;
      }
      else if (stack.Count == 1)
      {
        stack[stack.Count - 1].Context = context;
        this.baseContext = context;
      }
      else
      {
        stack[stack.Count - 1].Context = context;
        stack[stack.Count - 2].Context = context;
      }

      return retval;
    }

    public void AddCommentForContentAndSibling(string comment)
    {
      // Same targets as SetContextForContentAndSibling, but the comment is appended on its own
      // line rather than replacing what is there.
      if (stack.Count == 0)
      {
        if (!string.IsNullOrEmpty(this.baseComment))
          this.baseComment += Environment.NewLine;
        this.baseComment += comment;
        return;
      }
      if (stack.Count == 1)
      {
        if (!string.IsNullOrEmpty(stack[stack.Count - 1].Comment))
          stack[stack.Count - 1].Comment += Environment.NewLine;
        stack[stack.Count - 1].Comment += comment;
        if (!string.IsNullOrEmpty(this.baseComment))
          this.baseComment += Environment.NewLine;
        this.baseComment += comment;
        return;
      }

      // Comment joins every entry's comment, so the parent's alone shows once for the content
      // and once for the siblings.
      if (!string.IsNullOrEmpty(stack[stack.Count - 2].Comment))
        stack[stack.Count - 2].Comment += Environment.NewLine;
      stack[stack.Count - 2].Comment += comment;
    }

    public void AddCommentForContent(string comment)
    {
      if (stack.Count == 0)
      {
        if (!string.IsNullOrEmpty(this.baseComment))
          this.baseComment += Environment.NewLine;
        this.baseComment += comment;
        return;
      }

      if (!string.IsNullOrEmpty(stack[stack.Count - 1].Comment))
        stack[stack.Count - 1].Comment += Environment.NewLine;
      stack[stack.Count - 1].Comment += comment;
    }

    public bool IsStructuralContent
    {
      get
      {
        if (stack.Count == 0)
          return true;
        return stack[stack.Count - 1].IsStructuralContent;
      }
    }
  }
}
