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

    /// <summary>One frame: the keys are down, time moves on 1/60 s, coroutines and the mod run.</summary>
    static void Frame(params KeyCode[] keys)
    {
        Input.SetKeys(keys);
        Time.Advance(1 / 60f);
        MelonCoroutines.Step();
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

    /// <summary>TYPE's static Instance; made (and stored) when there is none yet, as the game would.</summary>
    static object Instance(Type type)
    {
        var member = StaticInstanceMember(type);
        var value = member == null ? null : Get(member, null);
        if (value is UnityEngine.Object uo ? uo != null : value != null) return value;
        if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
        value = Activator.CreateInstance(type);
        var now = member == null ? null : Get(member, null);
        if (member != null && (now == null || now is UnityEngine.Object o && o == null) && type.IsAssignableFrom(MemberType(member)))
        {
            if (member is FieldInfo f) f.SetValue(null, value);
            else if (member is PropertyInfo p && p.CanWrite) p.SetValue(null, value);
        }
        return value;
    }

    static BaseUIAction Screen(string name)
    {
        var type = FindType(name);
        if (!typeof(BaseUIAction).IsAssignableFrom(type)) throw new HostError(name + " is not a screen");
        return (BaseUIAction)Instance(type);
    }

    static void Call(string target, List<string> args)
    {
        int dot = target.LastIndexOf('.');
        if (dot < 0) throw new HostError("call needs TYPE.METHOD: " + target);
        var type = FindType(target.Substring(0, dot));
        string name = target.Substring(dot + 1);
        var method = type.GetMethods(All).FirstOrDefault(m => m.Name == name && !m.ContainsGenericParameters
            && args.Count <= m.GetParameters().Length && args.Count >= m.GetParameters().Count(p => !p.IsOptional))
            ?? throw new HostError($"no method {target} taking {args.Count} argument(s)");
        var ps = method.GetParameters();
        var values = ps.Select((p, i) => i < args.Count ? Value(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object self = method.IsStatic ? null : Instance(type) ?? throw new HostError(type.Name + " has no Instance");
        var result = method.Invoke(self, values);
        if (method.ReturnType != typeof(void)) Console.WriteLine("= " + Show(result));
    }

    static string Show(object v) => v == null ? "null" : v is string s ? "\"" + s + "\"" : v is IEnumerable e
        ? "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]" : Convert.ToString(v, CultureInfo.InvariantCulture);

    /// <summary>set TYPE.FIELD[.FIELD...] VALUE; a part may carry an index, as in pStaff[0].</summary>
    static void Set(string path, string raw)
    {
        var parts = path.Split('.');
        // The type name is the longest leading run of parts that names a type.
        for (int n = parts.Length - 1; n >= 1; n--)
        {
            var tname = string.Join(".", parts.Take(n));
            Type type;
            try { type = FindType(tname); } catch (HostError) { continue; }
            var first = Member(type, parts[n].Split('[')[0]);
            bool isStatic = first is FieldInfo f ? f.IsStatic : ((PropertyInfo)first).GetGetMethod(true)?.IsStatic == true;
            object self = isStatic ? null : Instance(type) ?? throw new HostError(type.Name + " has no Instance");
            Assign(self, type, parts, n, raw);
            return;
        }
        throw new HostError("unknown type in " + path);
    }

    static object Assign(object target, Type type, string[] parts, int i, string raw)
    {
        type ??= target.GetType();
        string part = parts[i];
        int? index = null;
        int br = part.IndexOf('[');
        if (br >= 0) { index = int.Parse(part.Substring(br + 1).TrimEnd(']')); part = part.Substring(0, br); }
        var member = Member(type, part);
        bool last = i == parts.Length - 1;
        object value;
        if (index == null)
        {
            value = last ? Value(raw, MemberType(member))
                : Assign(Get(member, target) ?? throw new HostError(part + " is null"), null, parts, i + 1, raw);
        }
        else
        {
            var list = Get(member, target) as IList ?? throw new HostError(part + " is not a list or is null");
            if (index < 0 || index >= list.Count) throw new HostError($"{part}[{index}] is out of range (count {list.Count})");
            var elemType = list.GetType().IsArray ? list.GetType().GetElementType()
                : list.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
            list[index.Value] = last ? Value(raw, elemType)
                : Assign(list[index.Value] ?? throw new HostError($"{part}[{index}] is null"), null, parts, i + 1, raw);
            return target;
        }
        // A struct on the way is changed in its box, then written back.
        if (last || MemberType(member).IsValueType)
        {
            if (member is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)member).SetValue(target, value);
        }
        return target;
    }

    static MemberInfo Member(Type type, string name) => type.GetField(name, All) ?? (MemberInfo)type.GetProperty(name, All)
        ?? throw new HostError($"{type.Name} has no field or property {name}");

    static object Get(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
    static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

    /// <summary>An argument as the given type: a number, true/false, an enum name (Type.Value or the bare
    /// name for an enum parameter), null, text, a list ("a|b|c") or a labelled UI object (Labelled).
    /// For object, the kind is guessed from the text.</summary>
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
        if (type.IsArray)
        {
            // A list: the parts between '|', each of the element type.
            var items = raw.Length == 0 ? new string[0] : raw.Split('|');
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            for (int k = 0; k < items.Length; k++) array.SetValue(Value(items[k], type.GetElementType()), k);
            return array;
        }
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            return Labelled(raw, type);
        if (type.IsEnum) return EnumValue(raw, type) ?? throw new HostError($"not a {type.Name}: {raw}");
        if (type == typeof(bool)) return bool.TryParse(raw, out var v) ? v : throw new HostError("not true/false: " + raw);
        try { return Convert.ChangeType(raw, type, inv); }
        catch (Exception) { throw new HostError($"not a {type.Name}: {raw}"); }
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
        var own = type == typeof(GameObject) ? null : go.Attach((Component)Activator.CreateInstance(type));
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
