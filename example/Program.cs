// The example host: does the mod loader's part (loads Richman11Accessibility.dll, creates the type its
// [assembly: MelonInfo] names, calls OnInitializeMelon, OnSceneWasLoaded, OnUpdate each frame and
// OnApplicationQuit) and the game's part (opens screens, calls game methods, sets game state, presses
// keys), reading one command a line from FILE or standard input. Spoken lines come from the Tolk
// stand-in; lines starting "> " echo a command, "? " a command that could not run, "! " a game error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MelonLoader;
using UnityEngine;

public static class Program
{
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static readonly Assembly Game = typeof(BaseUIAction).Assembly;
    static MelonMod mod;
    static int sceneIndex;

    public static void Main(string[] args)
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "Richman11Accessibility.dll");
        var asm = Assembly.LoadFrom(dll);
        var info = asm.GetCustomAttribute<MelonInfoAttribute>();
        if (info == null) { Console.WriteLine("? no [assembly: MelonInfo] in " + dll); return; }
        // The game's GameManager exists before any mod loads.
        if (GameManager.Instance == null) GameManager.Instance = new GameManager();
        mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.OnInitializeMelon();

        var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { if (!Run(Tokens(line))) break; }
            catch (TargetInvocationException ex) { var e = ex.InnerException ?? ex; Console.WriteLine($"! {e.GetType().Name}: {e.Message}"); }
            catch (HostError ex) { Console.WriteLine("? " + ex.Message); }
            catch (Exception ex) { Console.WriteLine($"! {ex.GetType().Name}: {ex.Message}"); }
        }
        mod.OnApplicationQuit();
    }

    class HostError : Exception { public HostError(string m) : base(m) { } }

    /// <summary>Runs one command; false ends the session.</summary>
    static bool Run(List<string> t)
    {
        string cmd = t[0], a1 = t.Count > 1 ? t[1] : null;
        switch (cmd)
        {
            case "scene" when a1 != null: mod.OnSceneWasLoaded(sceneIndex++, a1); break;
            case "open" when a1 != null: Screen(a1).Open(t.Count > 2 ? Value(t[2], typeof(object)) : null); break;
            case "close" when a1 != null: Screen(a1).Close(); break;
            case "call" when a1 != null: Call(a1, t.Skip(2).ToList()); break;
            case "set" when t.Count == 3: Set(a1, t[2]); break;
            case "key" when a1 != null:
                var keys = a1.Split('+').Select(k => Enum.TryParse(k, true, out KeyCode c) ? c : throw new HostError("unknown key: " + k)).ToArray();
                Frame(keys); break;
            case "wait" when a1 != null:
                float s = (float)Value(a1, typeof(float));
                for (int i = 0; i < Math.Max(1, (int)Math.Round(s * 60)); i++) Frame();
                break;
            case "quit": return false;
            default: throw new HostError(new[] { "scene", "open", "close", "call", "set", "key", "wait" }.Contains(cmd)
                ? "bad arguments: " + string.Join(" ", t) : "unknown command: " + cmd);
        }
        return true;
    }

    /// <summary>One frame: the keys are down, time moves on 1/60 s, coroutines step, the open screens'
    /// Update runs (as Unity calls it), then the mod's OnUpdate.</summary>
    static void Frame(params KeyCode[] keys)
    {
        Input.SetKeys(keys);
        Time.Advance(1 / 60f);
        MelonCoroutines.Step();
        foreach (var screen in GameEntry.UI.Opened) screen.Invoke("Update");
        mod.OnUpdate();
        Input.SetKeys();
    }

    static Type FindType(string name)
    {
        var type = Game.GetType(name) ?? AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType(name) ?? Types(a).FirstOrDefault(x => x.Name == name)).FirstOrDefault(x => x != null);
        return type ?? throw new HostError("unknown type: " + name);
    }

    static IEnumerable<Type> Types(Assembly a)
    {
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { return ex.Types.Where(x => x != null); }
    }

    static MemberInfo StaticInstanceMember(Type type) =>
        (MemberInfo)type.GetField("Instance", All & ~BindingFlags.Instance) ?? type.GetField("instance", All & ~BindingFlags.Instance)
        ?? (MemberInfo)type.GetProperty("Instance", All & ~BindingFlags.Instance) ?? type.GetProperty("instance", All & ~BindingFlags.Instance);

    /// <summary>TYPE's static Instance. A screen not made yet is made (the game makes a screen when it
    /// first shows it; its constructor makes it the Instance); any other type must have one.</summary>
    static object Instance(Type type)
    {
        var member = StaticInstanceMember(type);
        var value = member == null ? null : Get(member, null);
        if (value is UnityEngine.Object uo ? uo != null : value != null) return value;
        if (member == null || !typeof(BaseUIAction).IsAssignableFrom(type) || type.IsAbstract) throw new HostError(type.Name + " has no Instance");
        return Activator.CreateInstance(type);
    }

    static BaseUIAction Screen(string name)
    {
        var type = FindType(name);
        if (!typeof(BaseUIAction).IsAssignableFrom(type)) throw new HostError(name + " is not a screen");
        return (BaseUIAction)Instance(type);
    }

    /// <summary>call PATH.METHOD [ARGS]: PATH is a type (its static method, or its Instance's) or a
    /// member path below it, as in set (uMain.pMenuList[0], BattleMgr.pStaff[1]).</summary>
    static void Call(string target, List<string> args)
    {
        var (type, rest) = TypeAndRest(target);
        string name = rest[rest.Length - 1];
        object self = null;
        if (rest.Length > 1)
        {
            self = Walk(type, rest.Take(rest.Length - 1)) ?? throw new HostError(target.Substring(0, target.LastIndexOf('.')) + " is null");
            type = self.GetType();
        }
        var method = type.GetMethods(All).FirstOrDefault(m => m.Name == name && !m.ContainsGenericParameters
            && args.Count <= m.GetParameters().Length && args.Count >= m.GetParameters().Count(p => !p.IsOptional))
            ?? throw new HostError($"no method {target} taking {args.Count} argument(s)");
        var ps = method.GetParameters();
        var values = ps.Select((p, i) => i < args.Count ? Value(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        if (!method.IsStatic && self == null) self = Instance(type);
        var result = method.Invoke(method.IsStatic ? null : self, values);
        if (method.ReturnType != typeof(void)) Console.WriteLine("= " + Show(result));
    }

    static string Show(object v) => v == null ? "null" : v is string s ? "\"" + s + "\"" : v is IEnumerable e
        ? "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]" : Convert.ToString(v, CultureInfo.InvariantCulture);

    /// <summary>"TYPE.MEMBER...": the type is the longest leading run of parts that names one.</summary>
    static (Type type, string[] rest) TypeAndRest(string path)
    {
        var parts = path.Split('.');
        for (int n = parts.Length - 1; n >= 1; n--)
        {
            Type type;
            try { type = FindType(string.Join(".", parts.Take(n))); } catch (HostError) { continue; }
            return (type, parts.Skip(n).ToArray());
        }
        throw new HostError("unknown type in " + path);
    }

    /// <summary>One step of a member path: a member name, or an index (a list's or a dictionary's key).</summary>
    class Step { public string Name; public string Index; }

    /// <summary>"pSetting[2][1]" gives the member pSetting, then the indexes 2 and 1.</summary>
    static IEnumerable<Step> Steps(IEnumerable<string> parts)
    {
        foreach (var part in parts)
        {
            var pieces = part.Split('[');
            if (pieces[0].Length > 0) yield return new Step { Name = pieces[0] };
            foreach (var index in pieces.Skip(1)) yield return new Step { Index = index.TrimEnd(']') };
        }
    }

    /// <summary>The type a step holds below a container of type container.</summary>
    static Type StepType(Type container, Step step)
    {
        if (step.Name != null) return MemberType(Member(container, step.Name));
        if (container.IsArray) return container.GetElementType();
        var generic = container.GetInterfaces().Concat(new[] { container })
            .FirstOrDefault(i => i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(IDictionary<,>) || i.GetGenericTypeDefinition() == typeof(IList<>)));
        return generic?.GetGenericArguments().Last() ?? typeof(object);
    }

    static object Read(object container, Type type, Step step, string what)
    {
        if (step.Name != null) return Get(Member(type, step.Name), container);
        if (container is IList list)
        {
            int i = int.Parse(step.Index, CultureInfo.InvariantCulture);
            if (i < 0 || i >= list.Count) throw new HostError($"{what}[{i}] is out of range (count {list.Count})");
            return list[i];
        }
        if (container is IDictionary dict)
        {
            var key = Value(step.Index, type.GetGenericArguments().FirstOrDefault() ?? typeof(object));
            return dict.Contains(key) ? dict[key] : throw new HostError($"{what}[{step.Index}] does not exist");
        }
        throw new HostError(what + " is not a list");
    }

    static void Write(object container, Type type, Step step, object value)
    {
        if (step.Name != null)
        {
            var member = Member(type, step.Name);
            if (member is FieldInfo f) f.SetValue(container, value);
            else if (((PropertyInfo)member).CanWrite) ((PropertyInfo)member).SetValue(container, value);
            else throw new HostError(step.Name + " cannot be set");
        }
        else if (container is IList list) list[int.Parse(step.Index, CultureInfo.InvariantCulture)] = value;
        else ((IDictionary)container)[Value(step.Index, type.GetGenericArguments().First())] = value;
    }

    /// <summary>The value at a member path below TYPE (its static members, else its Instance's).</summary>
    static object Walk(Type type, IEnumerable<string> parts)
    {
        var steps = Steps(parts).ToList();
        object value = IsStatic(type, steps[0]) ? null : Instance(type);
        string what = type.Name;
        for (int k = 0; k < steps.Count; k++)
        {
            if (value == null && k > 0) throw new HostError(what + " is null");
            value = Read(value, k == 0 ? type : value.GetType(), steps[k], what);
            what += steps[k].Name != null ? "." + steps[k].Name : "[" + steps[k].Index + "]";
        }
        return value;
    }

    static bool IsStatic(Type type, Step first)
    {
        var member = Member(type, first.Name);
        return member is FieldInfo f ? f.IsStatic : ((PropertyInfo)member).GetGetMethod(true)?.IsStatic == true;
    }

    /// <summary>set TYPE.FIELD[.FIELD...] VALUE; a part may carry indexes, as in pStaff[0] or pSetting[2][1].</summary>
    static void Set(string path, string raw)
    {
        var (type, rest) = TypeAndRest(path);
        var steps = Steps(rest).ToList();
        Put(IsStatic(type, steps[0]) ? null : Instance(type), type, steps, 0, raw, type.Name);
    }

    /// <summary>Sets steps[k..] below container to raw. Each value on the way is written back, so a
    /// struct changed in its box is stored again.</summary>
    static void Put(object container, Type type, List<Step> steps, int k, string raw, string what)
    {
        var step = steps[k];
        string here = what + (step.Name != null ? "." + step.Name : "[" + step.Index + "]");
        object value;
        if (k == steps.Count - 1) value = Value(raw, StepType(type, step));
        else
        {
            value = Read(container, type, step, what) ?? throw new HostError(here + " is null");
            Put(value, value.GetType(), steps, k + 1, raw, here);
            if (!value.GetType().IsValueType) return;
        }
        Write(container, type, step, value);
    }

    static MemberInfo Member(Type type, string name) => type.GetField(name, All) ?? (MemberInfo)type.GetProperty(name, All)
        ?? throw new HostError($"{type.Name} has no field or property {name}");

    static object Get(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
    static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

    /// <summary>An argument as the given type: a number, true/false, an enum name (Type.Value or the bare
    /// name for an enum parameter), null, text, a list ("a|b|c", an array or a List), a labelled UI object
    /// (Labelled), or a game object: one reached by a path (BattleMgr.pStaff[0]) or one built from its
    /// fields ("iTargetStaff=2,iNoEff=1"; "info.iNowDay=14" sets a field below). For object, the kind is
    /// guessed from the text.</summary>
    static object Value(string raw, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type.IsByRef) type = type.GetElementType();
        var inv = CultureInfo.InvariantCulture;
        if (raw == "null" && !type.IsValueType) return null;
        if (type == typeof(string)) return raw;
        if (type == typeof(object))
        {
            if (int.TryParse(raw, NumberStyles.Integer, inv, out var i)) return i;
            if (float.TryParse(raw, NumberStyles.Float, inv, out var f)) return f;
            if (bool.TryParse(raw, out var b)) return b;
            var e = EnumValue(raw, null);
            return e ?? raw;
        }
        var element = type.IsArray ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (element != null)
        {
            // A list: the parts between '|', each of the element type.
            var items = raw.Length == 0 ? new string[0] : raw.Split('|');
            var array = Array.CreateInstance(element, items.Length);
            for (int k = 0; k < items.Length; k++) array.SetValue(Value(items[k], element), k);
            return type.IsArray ? array : Activator.CreateInstance(type, array);
        }
        if (type.IsEnum) return EnumValue(raw, type) ?? throw new HostError($"not a {type.Name}: {raw}");
        if (type == typeof(bool)) return bool.TryParse(raw, out var v) ? v : throw new HostError("not true/false: " + raw);
        if (type.IsPrimitive || type == typeof(decimal))
        {
            try { return Convert.ChangeType(raw, type, inv); }
            catch (Exception) { throw new HostError($"not a {type.Name}: {raw}"); }
        }
        if (Reached(raw, type, out var found)) return found;
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            return Labelled(raw, type);
        if (raw.Contains('=') && (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null))
        {
            object made = Activator.CreateInstance(type);
            foreach (var pair in raw.Split(','))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) throw new HostError($"not FIELD=VALUE: {pair}");
                Put(made, type, Steps(pair.Substring(0, eq).Trim().Split('.')).ToList(), 0, pair.Substring(eq + 1), type.Name);
            }
            return made;
        }
        throw new HostError($"not a {type.Name}: {raw}");
    }

    /// <summary>raw as a path to an existing object of the type (TYPE.MEMBER...).</summary>
    static bool Reached(string raw, Type type, out object found)
    {
        found = null;
        Type t;
        string[] rest;
        try { (t, rest) = TypeAndRest(raw); } catch (HostError) { return false; }
        if (t.IsEnum) return false;
        found = Walk(t, rest);
        if (found != null && !type.IsInstanceOfType(found)) throw new HostError($"{raw} is not a {type.Name}");
        return true;
    }

    /// <summary>A UI object made from text, as the game's prefabs would be: "LABEL" gives an object named LABEL
    /// with the component and a child "Text" showing LABEL; "PATH=LABEL" puts that Text at PATH instead
    /// (e.g. tHighlighted/Hint/hint/Text=Sound). A Text itself just shows LABEL.</summary>
    static object Labelled(string raw, Type type)
    {
        int eq = raw.IndexOf('=');
        string path = eq > 0 ? raw.Substring(0, eq) : "Text", label = eq > 0 ? raw.Substring(eq + 1) : raw;
        var go = new GameObject(label);
        if (type == typeof(UnityEngine.UI.Text) && eq < 0) return go.Attach(new UnityEngine.UI.Text { text = label });
        var own = type == typeof(GameObject) ? null : typeof(Transform).IsAssignableFrom(type) ? go.transform
            : go.Attach((Component)Activator.CreateInstance(type));
        go.transform.Add(path).gameObject.Attach(new UnityEngine.UI.Text { text = label });
        return (object)own ?? go;
    }

    /// <summary>"Type.Value" (nested types with dots too), or a bare name or number when the enum is known.</summary>
    static object EnumValue(string raw, Type type)
    {
        int dot = raw.LastIndexOf('.');
        if (dot > 0)
        {
            var tname = raw.Substring(0, dot);
            var t = Game.GetType(tname) ?? Game.GetType(tname.Replace('.', '+'))
                    ?? Game.GetTypes().FirstOrDefault(x => x.IsEnum && x.Name == tname.Split('.').Last());
            if (t != null && t.IsEnum && (type == null || t == type) && Enum.IsDefined(t, raw.Substring(dot + 1)))
                return Enum.Parse(t, raw.Substring(dot + 1));
        }
        if (type != null && (Enum.IsDefined(type, raw) || int.TryParse(raw, out _))) return Enum.Parse(type, raw);
        return null;
    }

    /// <summary>Splits a line at spaces; "double quotes" keep text with spaces together.</summary>
    static List<string> Tokens(string line)
    {
        var tokens = new List<string>();
        var sb = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line)
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (char.IsWhiteSpace(c) && !quoted) { if (any) tokens.Add(sb.ToString()); sb.Clear(); any = false; }
            else { sb.Append(c); any = true; }
        }
        if (any) tokens.Add(sb.ToString());
        return tokens;
    }
}
