/*
 * Generates TypeScript model files from .NET model types by reflection. MakeTSModel groups types
 * into modules, one .ts file each. BuildAllDependencies works out, for every module, the
 * string-union script types it uses and the other modules it must import from.
 * CheckAllDependencies stops the run before any file is written if a referenced model type belongs
 * to no module. WriteAllModules then writes each file through the single writer field _sw, so all
 * writes must fall between BeginWriteModule and EndWriteModule. Module order matters: a union type
 * is declared by the first module written that uses it, and later modules import it from that
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

// ReSharper disable PossibleNullReferenceException

namespace Analytic4.Model.CodeGenerator
{
    public class ModelBuilder
    {
        /// <summary>
        /// Module whose properties use ScriptTypes.FunctionType; when several do, the last one in
        /// the list wins. FunctionFactory is written into this file.
        /// </summary>
        private Module _functionModule;
        /// <summary>
        /// Writer for the file being generated; BeginWriteModule replaces it and EndWriteModule
        /// disposes it.
        /// </summary>
        private StreamWriter _sw;
        /// <summary>
        /// For each module already written, the union types it declared itself; later modules
        /// import these instead of redeclaring them.
        /// </summary>
        private Dictionary<Module, ScriptTypes[]> _dicTypeScriptDeclaration=new Dictionary<Module, ScriptTypes[]>();
        /// <summary>
        /// One parameterless-constructed instance per type, reused to read default values and
        /// function_type.
        /// </summary>
        private Dictionary<Type, object> _dicObjectInstance=new Dictionary<Type, object>();
        private CommentBuilder _commentBuilder=new CommentBuilder();

        public string OutputDir { get; private set; }
        private string A4ModelDir => Path.Combine(OutputDir, "a4-model");
        private List<Module> _modules=new List<Module>();
        /// <summary>
        /// One indentation level in generated code; WriteLine(int, ...) repeats it margin times.
        /// </summary>
        private const string DefMargin = "  ";

        /// <summary>
        /// The order of the AddToBuild calls sets the write order, and so which file declares each
        /// shared union type.
        /// </summary>
        public void MakeTSModel(string outputDir, string commentFileName)
        {
            OutputDir = outputDir;
            _commentBuilder.Init(commentFileName);

            // A type listed in two modules resolves to the first one, because BuildAllDependencies
            // uses FirstOrDefault.
            AddToBuild("extra.model.ts", typeof(A4Extra), typeof(A4InjectionExtra), typeof(A4Source), typeof(A4SamplesInfoExtra), typeof(A4MethodExtra), typeof(A4ChannelExtra), typeof(A4ChannelMarker));
            AddToBuild("common.model.ts", typeof(IIdItem), typeof(Point), typeof(DeltaValue), typeof(A4Concentration), typeof(PercentValue), typeof(A4DetectorInfo), typeof(A4MSDQ3BuildInfo), typeof(A4DMDInfo), typeof(A4DMDBuildChannel), typeof(A4ParentMethod), typeof(A4PlanSource), typeof(A4UserFormulaResults));
            AddToBuild("mode-config.model.ts", typeof(A4ModeConfigItem), typeof(A4ModeConfig));
            AddToBuild("project.model.ts", typeof(A4Project));
            AddToBuild("channel.model.ts", typeof(A4Channel), typeof(A4Channels), typeof(A4SamplesInfo), typeof(A4ChannelInfo));
            AddToBuild("peak.model.ts", typeof(A4Peaks), typeof(A4Peak), typeof(A4PeakCalculation), typeof(A4PeakPoints), typeof(IA4PeakRetention), typeof(A4PeakRetention));
            AddToBuild("msd-nist.model.ts", typeof(A4MSSearchResult), typeof(A4MSTriangle), typeof(NISTComponent), typeof(NISTName), typeof(A4MSQualityAnalyseSettings), typeof(A4MSIntegrationSettings), typeof(A4MSTriangleSettings), typeof(A4MSIonoPeak), typeof(A4MSTriangleMarker), typeof(A4MSTriangleInfo));
            AddToBuild("msd-data.model.ts", typeof(MSDPanelComponent), typeof(MSDPanelComponents), typeof(A4MSRangeOperations), typeof(A4MSData), typeof(A4MSRulesDefinition), typeof(A4MSClassicRuleDef), typeof(A4MSIgnoreSegmentRuleDef), typeof(A4MSChinaRuleDef), typeof(A4MSRange), typeof(A4MSChinaComponent));
            AddToBuild("injection.model.ts", typeof(IA4InjectionData), typeof(A4InjectionData), typeof(A4PassportComponents), typeof(A4PassportComponent), typeof(A4Passport), typeof(A4MethodInfo), typeof(A4UserFields), typeof(A4PanelInfo), typeof(A4PanelData), typeof(A4Instrument), typeof(A4Environment), typeof(A4Component), typeof(A4Components), typeof(A4CalcComponents), typeof(A4CalcComponent), typeof(A4MsdPeak), typeof(A4MsdPeaks));
            AddToBuild("data-pack.model.ts", typeof(A4ChannelDataItem), typeof(A4ChannelDataItems), typeof(A4InjectionDataItem), typeof(A4InjectionDataItems), typeof(A4DataPack));
            AddToBuild("injection-group.model.ts", typeof(A4Group));
            AddToBuild("method.model.ts", 
                typeof(A4Method), typeof(A4MethodPassport), typeof(A4GradLevel), typeof(A4GradLevels), typeof(A4Graduation), typeof(A4GradPoint), typeof(IA4MethodComponent), typeof(A4MethodComponent), typeof(A4MethodComponents), typeof(A4MsdIdentifications), typeof(A4FormulaRef),typeof(A4UserFormula), typeof(A4UserFormulas), typeof(A4MsdIdentification), typeof(A4CustomNames), typeof(A4CustomName), typeof(A4MethodGraduation41), typeof(A4GradLevel41), typeof(A4GradLevel41InjectionInfo), typeof(A4GradLevel41ComponentInfo));
            AddToBuild("process.model.ts", typeof(A4Processes), typeof(IA4ProcessInfo), typeof(A4ProcessInfo), typeof(A4IntegrationEvent));
            AddToBuild("filters.model.ts", typeof(A4Filters), typeof(IA4FilterInfo), typeof(A4FilterInfo));
            AddToBuild("function.model.ts", typeof(IA4Function), typeof(A4PolynomialFunction), typeof(A4TabularFunction), typeof(A4PiecewiseFunction), typeof(A4AverageFunction), typeof(A4CalibrationStatistics));

            // Dependencies must be built before checking, and checking happens before writing, so
            // a missing type throws before any file is created.
            BuildAllDependencies();
            CheckAllDependencies();
            WriteAllModules();
        }

        private void WriteAllModules()
        {
            foreach (var module in _modules)
            {
                BeginWriteModule(module.FileName);
                // Imports, union declarations and FunctionFactory must come before the classes in
                // each file.
                WriteAllDependencies(module);
                foreach (var type in module.Types)
                {
                    WriteSourceCode(type);
            }
                EndWriteModule();
            }
        }


        private void AddToBuild(string fileName, params Type[] types)
        {
            _modules.Add(new Module(fileName, types));
        }

        private void WriteAllDependencies(Module module)
        {
            WriteModelDependencies(module);
            WriteTypeDeclaration(module);
            // FunctionFactory goes only into the function module, after its declarations and
            // before its classes.
            if (module == _functionModule)
                WriteFunctionBuilder(module);
        }


        /// <summary>
        /// Emits one import line per dependency module. It imports the referenced names and, for
        /// interfaces, the concrete type GetTypeForConstructor returns, because generated copy code
        /// calls new on that type. For example, referencing interface IA4ProcessInfo could also
        /// import its concrete class.
        /// </summary>
        private void WriteModelDependencies(Module module)
        {
            foreach (var m in module.DependsOn)
            {
                var impList = m.Classes.Select(a => a.Name).ToList();
                var impListInterface = m.Classes.Where(a => a.IsInterface).Select(a =>
                {
                    var type = TypeToString.GetTypeForConstructor(a);
                    return type != a ? type.Name : null;
                }).Where(a=>!string.IsNullOrEmpty(a)).ToArray();
                if (impListInterface.Length > 0)
                    Thread.Sleep(0);
                impList.AddRange(impListInterface);
                // Distinct drops a concrete type that was also referenced directly.
                impList = impList.Distinct().ToList();
                // Generated copy code calls FunctionFactory.create for IA4Function properties, so
                // the factory is imported along with the interface.
                if (m.Classes.Any(a => a == typeof(IA4Function)))
                    impList.Add("FunctionFactory");
                WriteImport(m.Module.FileName, impList);
            }

            // A blank separator line is written only when at least one import was written.
            if (module.DependsOn.Any())
                WriteLine("");
        }

        /// <summary>
        /// For each union type, imports it if an earlier module declared it; otherwise declares it
        /// inline, e.g. values a and b give "export declare type X = 'a' | 'b';". A type whose
        /// GetValues returns null is neither imported nor declared.
        /// </summary>
        private void WriteTypeDeclaration(Module module)
        {
            var moduleTsTypes=new List<ScriptTypes>();
            foreach (var tsType in module.ScriptTypes)
            {
                // With no match, FirstOrDefault on the dictionary gives a default pair whose Key
                // is null.
                var declarationModule = _dicTypeScriptDeclaration.FirstOrDefault(a => a.Value.Contains(tsType));
                if (declarationModule.Key != null)
                    WriteImport(declarationModule.Key.FileName, new[] { tsType.ToString() });
                else
                {
                    var values = tsType.GetValues();
                    if (values != null)
                    {
                        WriteLine("export declare type {0} = {1};", tsType, string.Join(" | ", values.Select(a => $"'{a}'")));
                        moduleTsTypes.Add(tsType);
                    }
                }
            }
            if (module.ScriptTypes.Any())
            {
                // Only types this module declared itself are recorded, so later modules import
                // from the declaring file and not from an importer.
                _dicTypeScriptDeclaration[module] = moduleTsTypes.ToArray();
                WriteLine("");
            }
        }

        private void WriteSourceCode(Type type)
        {
            #region Описание объявления класса или интерфейса

            WriteComment(type);

            var typeString = type.IsInterface ? "interface" : "class";

            var definition = $"export {typeString} {type.Name}";
            // Only a base type in the model namespace becomes an extends clause; System.Object and
            // null are skipped by IsA4Type.
            if (IsA4Type(type.BaseType))
                definition = $"{definition} extends {type.BaseType.Name}";

            var interfaces = type.GetInterfaces().Where(IsA4Type).ToArray();
            if (interfaces.Any())
            {
                // Removes interfaces that another listed interface already inherits, leaving the
                // most derived ones. For example, with IA and IB where IB extends IA, only
                // "implements IB" is written.
                var inter=new List<Type>(interfaces);
                foreach (var i in interfaces)
                foreach (var chink in i.FindInterfaces((type1,criteria)=>true, null))
                    if (inter.Contains(chink))
                        inter.Remove(chink);
                definition = $"{definition} {(type.IsInterface?"extends":"implements")} {string.Join(", ", inter.Select(a => a.Name))}";
            }

            WriteLine("{0} {{", definition);

            #endregion

            // Interfaces get no copy methods or constructor.
            if (!type.IsInterface)
                WriteConstructor(type);

            // Extra member text from FunctionBuilder is written as is; null means the type has
            // none.
            var functions = FunctionBuilder.GetClassFunctions(type);
            if (functions!=null)
                foreach (var f in functions)
                {
                    WriteLine(f);
                }

            // Only properties declared on this type itself; inherited ones come through the
            // extends clause.
            foreach (var info in type.GetProperties().Where(a => a.DeclaringType == type))
            {
                WriteProperty(info);
            }

            WriteLine("}");
            WriteLine("");
        }

        /// <summary>
        /// Emits FunctionFactory.create. It parses a JSON string if it is given one, then switches
        /// on function_type and constructs the matching class. An unknown value or a falsy input
        /// returns null.
        /// </summary>
        private void WriteFunctionBuilder(Module module)
        {
            WriteLine("export class {0} {{", "FunctionFactory");
            WriteLine(1, "static create(value: any): IA4Function | null {");
            WriteLine(2, "if (!value) return null;");
            WriteLine(2, "const obj=typeof value == 'string'?JSON.parse(value):value;");
            WriteLine(2, "switch (obj.{0}) {{", nameof(IA4Function.function_type));
            var tsValues = ScriptTypes.FunctionType.GetValues();
            foreach (var tsValue in tsValues!)
            {
                // A function type value with no class in this module gets no case.
                var classForFunctionType = GetClassForFunctionType(module, tsValue);
                if (classForFunctionType != null)
                {
                    WriteLine(3, $"case '{tsValue}':");
                    WriteLine(4, $"return new {classForFunctionType.Name}(obj);");
                }
            }
            WriteLine(2, "}");
            WriteLine(2, "return null;");
            WriteLine(1, "}");
            WriteLine("}");
        }

        /// <summary>Получить тип для указанного типа функции</summary>
        private Type GetClassForFunctionType(Module module, string functionType)
        {
            // Instantiates each non-interface type through the cache and returns the first whose
            // function_type equals the value, so these types need parameterless constructors.
            return module.Types
                .Where(a => !a.IsInterface).FirstOrDefault(a =>
                    GetInstance(a) is IA4Function function && function.function_type == functionType);
        }

        /// <summary>Получить экземпляр объекта</summary>
        private object GetInstance(Type type)
        {
            // Creates the instance on the first request and returns the cached one after that.
            if (!_dicObjectInstance.TryGetValue(type, out var obj))
                obj = _dicObjectInstance[type] = Activator.CreateInstance(type);
            return obj;
        }

        /// <summary>Записать описание свойства</summary>
        private void WriteProperty(PropertyInfo info)
        {
            var attr = info.GetCustomAttributes(true);
            // если свойство нужно игнорировать то, возвращаемся
            if (attr.FirstOrDefault(a => a is ScriptIgnoreAttr) != null)
                return;

            WriteComment(info);

            string defValue = null;
            // A read-only property on a concrete class gets its default from a cached instance.
            // Strings are quoted, bools become lower-case literals, and other values use ToString.
            // A null string gives '' and any other null gives no initializer.
            if (!info.CanWrite && !info.DeclaringType.IsAbstract && !info.DeclaringType.IsInterface)
            {
                var value = info.GetValue(GetInstance(info.DeclaringType), null);
                defValue = info.PropertyType == typeof(string) ? $"'{value}'" : value is bool b ? (b ? "true" : "false") : value?.ToString();
            }

            var hasNotNullAttribute = attr.FirstOrDefault(a => a is NotNullAttr) != null;
            // The name gets "?" unless NotNullAttr is present; read-only properties get the
            // readonly prefix.
            WriteProperty(hasNotNullAttribute ? info.Name : info.Name + "?", TypeToString.ConvertTs(info, true, true), defValue,
                info.CanWrite ? DefMargin : DefMargin + "readonly ");
        }

        /// <summary>Записать описане свойства</summary>
        private void WriteProperty(string propertyName, string propertyType, string defValue, string margin)
        {
            // The extra NewLine leaves a blank line after each property.
            WriteLine("{0}{1}: {2}{3};{4}", margin, propertyName, propertyType, string.IsNullOrEmpty(defValue) ? null : " = " + defValue, Environment.NewLine);
        }

        private void WriteImport(string fileName, IEnumerable<string> classNames)
        {
            // Trims array brackets so "A4Peak[]" imports as A4Peak, and deduplicates after
            // trimming. The path drops the extension, e.g. "peak.model.ts" becomes './peak.model'.
            WriteLine("import {{{0}}} from './{1}'", string.Join(", ", classNames.Select(a => a.TrimEnd('[', ']')).Distinct()), Path.GetFileNameWithoutExtension(fileName));
        }

        /// <summary>
        /// Special properties are those that need more than plain assignment when copied:
        /// functions, arrays, model types and dates.
        /// </summary>
        private bool IsSpecialProperty(PropertyInfo info)
        {
            return info.PropertyType == typeof(IA4Function) || TypeToString.IsArray(info) ||
                   IsA4Type(info.PropertyType) || TypeToString.GetScriptType(info) == ScriptTypes.Date;
        }


        /// <summary>
        /// Generates a static copy method. deepCopy (all = true) first copies every field with
        /// Object.assign and then rebuilds the special properties. deepCopyKnown copies only the
        /// properties this type declares or inherits. Both accept an object or a JSON string and
        /// create dest when it is omitted. When source is falsy the method returns without a value.
        /// </summary>
        private void WriteDeepCopy(Type type, bool all)
        {
            #region Объявление метода

            WriteComment(all ? "Полный клон объекта" : "Копирование только известных свойств", DefMargin);
            var definition = "static";
            // The base model class has the same static method, so the derived one is marked
            // override.
            if (IsA4Type(type.BaseType))
                definition = $"{definition} override";


            var funcName = all ? "deepCopy" : "deepCopyKnown";

            WriteLine(1, "{0} {3} ({1}: any, {2}?: any) {{", definition, "source", "dest", funcName);
            WriteLine(2, "if (!{0}) {0} = new {1}();", "dest", type.Name);
            WriteLine(2, "if (!{0}) return;", "source");

            WriteLine(2, "const {0}=typeof {1} == 'string'?JSON.parse({1}):{1};", "obj", "source");
            if (all)
                WriteLine(2, "Object.assign({0},{1});", "dest", "obj");

            #endregion

            #region Цикл по всем свойствам

            // Plain properties come first, then special ones, each group sorted by name.
            // GetProperties includes inherited properties, so base properties are copied too.
            var propertyInfos = type.GetProperties().OrderBy(a => IsSpecialProperty(a)).ThenBy(a => a.Name);

            // "let " is emitted only on the first propertyName assignment, so the variable is
            // declared once per method.
            var before = "let ";
            foreach (var info in propertyInfos)
            {
                if (info.GetCustomAttributes(typeof(ScriptIgnoreAttr), true).Length > 0)
                    continue;
                var hasCondition = false;

                // deepCopyKnown assigns propertyName for every property; deepCopy does so only for
                // special ones, since Object.assign already copied the plain ones.
                if (!all)
                {
                    WriteLine(2, "{2}{0} = '{1}'", "propertyName", info.Name, before);
                    before = "";
                }
                // A missing value, or a non-array value for an array property, deletes the
                // property from dest; the conversion goes in the else branch.
                if (IsSpecialProperty(info))
                {

                    if (all)
                    {
                        WriteLine(2, "{2}{0} = '{1}'", "propertyName", info.Name, before);
                        before = "";
                    }
                    if (TypeToString.IsArray(info))
                        WriteLine(2, "if (!Array.isArray({0}[{1}])) {{", "obj", "propertyName");
                    else
                        WriteLine(2, "if ({0}[{1}] == null) {{", "obj", "propertyName");
                    WriteLine(3, "delete {0}[{1}]", "dest", "propertyName");
                    WriteLine(2, "} else {");
                    hasCondition = true;
                }
                // deepCopyKnown initializes every property, inside the else branch when the
                // property is special.
                if (!all)
                    WritePropertyInitialization(hasCondition ? 3 : 2, info, "dest", all);
                    

                // deepCopy initializes only special properties, inside the else branch, and closes
                // the branch. For an array of model objects this gives: if
                // (!Array.isArray(obj[propertyName])) { delete … } else { dest[propertyName] =
                // obj[propertyName]?.map(a => new T(a)); }.
                if(hasCondition)
                {
                    if(all)
                        WritePropertyInitialization(hasCondition ? 3 : 2,info, "dest", all);
                    WriteLine(2, "}");
                }
            }

            #endregion

            WriteLine(2, "return {0};", "dest");
            WriteLine(1, "}");

            WriteLine(1, "");
        }

        /// <summary>
        /// Writes both copy methods, then a constructor that fills this from source via deepCopy,
        /// calling super() first when there is a model base class.
        /// </summary>
        private void WriteConstructor(Type type)
        {
            WriteDeepCopy(type, true);

            WriteDeepCopy(type, false);

            WriteLine(1, "constructor({0}?: any) {{", "source");
            if (IsA4Type(type.BaseType))
                WriteLine(2, "super();");

            WriteLine(2, "{0}.{1}({2}, {3})", type.Name, "deepCopy", "source", "this");

            WriteLine(1, "}");
        }

        /// <summary>Получить код для инициализации особых свойств свойств</summary>
        private void WritePropertyInitialization(int margin, PropertyInfo info, string thisVar, bool all)
        {
            // Function properties are rebuilt through the factory, which picks the concrete class
            // by function_type.
            if (info.PropertyType == typeof(IA4Function))
            {
                WriteLine(margin, "{3}[{0}] = {1}.create({2}[{0}]);",
                    "propertyName", "FunctionFactory", "obj",thisVar);
                return;
            }

            if (TypeToString.IsArray(info))
            {

                // An array type's full name such as "Analytic4.Model….X[]" still starts with the
                // model prefix, so arrays of model types take this branch. Other arrays are copied
                // shallowly with map(a => a).
                if (IsA4Type(info.PropertyType))
                {

                    if(all)
                        WriteLine(margin, "{3}[{0}] = {1}[{0}]?.map(a => new {2}(a));",
                        "propertyName", "obj",
                        TypeToString.ConvertTs(info, false, false), thisVar);
                    else
                        WriteLine(margin, "{3}[{0}] = {1}[{0}]?.map(a => {2}.deepCopyKnown(a));",
                            "propertyName", "obj",
                            TypeToString.ConvertTs(info, false, false), thisVar);
                }

                else
                    WriteLine(margin, "{2}[{0}] = {1}[{0}]?.map(a => a);",
                        "propertyName", "obj",thisVar);
                return;
            }
            if(IsA4Type(info.PropertyType) || TypeToString.GetScriptType(info) == ScriptTypes.Date)
            {
                // An interface cannot be constructed, so the concrete type from
                // GetTypeForConstructor is used.
                var typeToConvert = info.PropertyType.IsInterface
                    ? TypeToString.GetTypeForConstructor(info.PropertyType)
                    : info.PropertyType;
                // deepCopyKnown recurses with deepCopyKnown for model objects. Dates, and all
                // cases in deepCopy, are constructed with new.
                if (!all && TypeToString.GetScriptType(info) != ScriptTypes.Date)
                    WriteLine(margin, "{3}[{0}] = {1}.deepCopyKnown({2}[{0}]);",
                        "propertyName", TypeToString.ConvertTs(typeToConvert, info, true,false), "obj", thisVar);
                else
                    WriteLine(margin, "{3}[{0}] = new {1}({2}[{0}]);",
                        "propertyName", TypeToString.ConvertTs(typeToConvert, info, true,false), "obj",thisVar);
                return;
            }
            // Every other property is copied by plain assignment.
            WriteLine(margin, "{2}[{0}] = {1}[{0}]", "propertyName", "obj", thisVar);
        }

        private void WriteLine(int margin, string format, params object[] args)
        {
            // The margin is a count of DefMargin units, e.g. 2 gives four spaces.
            WriteLine(string.Concat(Enumerable.Repeat(DefMargin, margin)) + format, args);
        }
        private void WriteLine(string format, params object[] args)
        {
            // With no arguments the text is written raw, so literal braces such as "}" are not
            // parsed as format placeholders.
            if(args.Length==0)
                _sw.WriteLine(format);
            else
                _sw.WriteLine(format,args);
        }

        private void BeginWriteModule(string fileName)
        {
            var dir = A4ModelDir;
            // Creates the output folder on first use; passing false to StreamWriter overwrites any
            // existing file.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            _sw = new StreamWriter(Path.Combine(dir, fileName), false);
            WriteComment(new[]
                {"---------------------------        Не изменять!       ---------------------------",
                "--------------------------- Файл построен конвертером ---------------------------"});
        }

        private void EndWriteModule()
        {
            // After disposal _sw cannot be used until the next BeginWriteModule.
            _sw.Flush();
            _sw.Dispose();
        }

        /// <summary>
        /// For each module, records the union types it uses and maps every referenced model type
        /// outside the module to the first module that lists it. Types found in no module are
        /// collected for CheckAllDependencies.
        /// </summary>
        private void BuildAllDependencies()
        {
            foreach (var module in _modules)
            {
                // Distinct makes each union type appear once per module.
                module.ScriptTypes = module.Types.SelectMany(GetScriptTypes).Distinct().ToArray();
                if (module.ScriptTypes.Contains(ScriptTypes.FunctionType))
                    _functionModule = module;

                // выбираем все типы из массива, которые не являются стандартными, а также которые не входят в модуль
                var allRef = module.Types.SelectMany(GetA4Types).Distinct()
                    .Where(a => !module.Types.Any(b => IsSameType(a, b))).ToArray();

                foreach (var type in allRef)
                {
                    var depModule = _modules.FirstOrDefault(a => a.Types.Any(b => IsSameType(type, b)));
                    if (depModule == null)
                    {
                        // Unresolved types are collected rather than thrown, so the exception can
                        // list all of them at once.
                        module.NotFoundTypes.Add(type);
                        continue;
                    }

                    var dependsOn = module.DependsOn.FirstOrDefault(a => a.Module == depModule);
                    if (dependsOn == null)
                        module.DependsOn.Add(dependsOn = new ModuleDepend() { Module = depModule });
                    dependsOn.Classes.Add(type);
                }
            }
        }

        private bool IsSameType(Type type1, Type type2)
        {
            // Trimming brackets lets an array type match its element type, e.g. "X[]" becomes "X".
            return GetFullName(type1) == GetFullName(type2);
        }

        private string GetFullName(Type type)
        {
            return type.FullName.Trim('[',']');
        }

        private void CheckAllDependencies()
        {
            Type[] notFoundTypes = _modules.SelectMany(a => a.NotFoundTypes).ToArray();
            if (notFoundTypes.Any())
            {
                // Reports every unresolved type's full name in one exception.
                throw new CodeGeneratorException(string.Format("Не могу найти зависимые типы {1}{1}[{0}]{1}",
                    string.Join(", ", notFoundTypes.Select(a => a.FullName)), Environment.NewLine));
            }
        }

        private Type[] GetA4Types(Type type)
        {
            // Property types can be array types; IsSameType and WriteImport strip the brackets
            // later.
            return type.GetProperties().Where(a => IsA4Type(a.PropertyType) && !IsIgnore(a))
                .Select(a => a.PropertyType).Concat(type.GetInterfaces().Where(a => IsA4Type(a)))
                .Concat(new[] { type.BaseType }.Where(IsA4Type)).ToArray();
        }

        private IEnumerable<ScriptTypes> GetScriptTypes(Type type)
        {
            // GetScriptType returns null for properties with no union type; those are filtered out
            // before the cast.
            return type.GetProperties().Select(TypeToString.GetScriptType).Where(a => a != null).Cast<ScriptTypes>();
        }

        private bool IsA4Type(Type type)
        {
            if (type == null)
                return false;
            // Model types are recognized by namespace prefix; a null type, such as the base of an
            // interface or of Object, is not one.
            return type.FullName.StartsWith("Analytic4.Model");
        }

        private bool IsIgnore(PropertyInfo info)
        {
            return info.GetCustomAttributes(typeof(ScriptIgnoreAttr), true).Length > 0;
        }

        private void WriteComment(PropertyInfo propertyInfo)
        {
            WriteComment(_commentBuilder.GetSummaryToProperty(propertyInfo.DeclaringType.FullName, propertyInfo.Name), DefMargin);
            
        }

        private void WriteComment(Type type)
        {
            WriteComment(_commentBuilder.GetSummaryToClass(type.FullName));
        }

        /// <summary>
        /// A missing summary writes nothing; otherwise a three-line block comment indented by
        /// margin.
        /// </summary>
        private void WriteComment(string comment, string margin = null)
        {
            if (string.IsNullOrEmpty(comment))
                return;
            WriteLine("{0}/**",margin);
            WriteLine("{1}* {0}", comment,margin);
            WriteLine("{0}*/",margin);
        }

        /// <summary>
        /// Writes one block comment with a line per string; used for the file header.
        /// </summary>
        private void WriteComment(string[] comments, string margin = null)
        {
            WriteLine("{0}/**",margin);
            foreach (var comment in comments)
                WriteLine("{1}* {0}", comment,margin);
            WriteLine("{0}*/",margin);
        }
    }

    /// <summary>
    /// One output file: its types, plus dependency data filled by BuildAllDependencies. ScriptTypes
    /// stays null until then.
    /// </summary>
    public class Module
    {
        public List<ModuleDepend> DependsOn { get; private set; }
        public List<Type> NotFoundTypes { get; private set; }
        public ScriptTypes[] ScriptTypes { get; set; }
        public string FileName { get; private set; }
        public Type[] Types { get; private set; }

        public Module(string fileName, Type[] types)
        {
            FileName = fileName;
            Types = types;
            DependsOn = new List<ModuleDepend>();
            NotFoundTypes = new List<Type>();
        }
    }

    public class CodeGeneratorException : Exception
    {
        public CodeGeneratorException(string text) : base(text)
        {
        }
    }

    /// <summary>
    /// The types one module imports from another module. An array type and its element type can
    /// both appear here; WriteImport merges them.
    /// </summary>
    public class ModuleDepend
    {
        public ModuleDepend()
        {
            Classes = new List<Type>();
        }

        public Module Module { get; set; }
        public List<Type> Classes { get; set; }
    }
}
