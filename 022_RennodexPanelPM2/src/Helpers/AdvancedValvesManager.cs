using Rennodex.Panel.Common;
using Rennodex.Panel.PM2.Model;

namespace Rennodex.Panel.PM2.Helpers;

/// <summary>
/// Вспомогательный класс для управления расширенным программированием
/// </summary>
internal class AdvancedValvesManager
{
    private readonly bool _isActive;
    private readonly List<ValveStep> _program;
    private int _currentIndex;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="valves">Коллекция клапанов МКК (без потоковых)</param>
    public AdvancedValvesManager(IEnumerable<ValveBase> valves)
    {
        // Copied once because the sequence is read several times below.
        var valvesArray = valves.ToArray();

        // Расширенный режим (используется доп. программирование) актиывен если хотя бы у одного
        // из клапанов задано более 4 shагов. В стандартном режиме программирования массив содержит
        // не больше 4 записей

        if (valvesArray.Any(v => v.Program.Count > 4))
        {
            _isActive = true;
        }

        if (!_isActive)
        {
            return;
        }

        // Builds the schedule only in extended mode; otherwise _program stays null and
        // GetValvesData returns before using it.
        _program = CreateProgram(valvesArray);
        _currentIndex = 0;
    }

    private static List<ValveStep> CreateProgram(IList<ValveBase> valves)
    {
        // Сначала инициализируем положения клапанов, которые они занимают до начала работы
        // программы. Все клапаны, для которых задано положение 0, окажутся в положении "закрыто",
        // все остальконые - в положении "открыто"
        foreach (var v in valves)
        {
            // This overwrites ValvePositionSwitch on the valves themselves, since it is used as a
            // running state while building steps.
            v.ValvePositionSwitch = v.StartPosition == 0 ? 0 : 1;
        }

        var result = new List<ValveStep>();

        // Получим все шаги из программирования всех клапанов, отсортируем их по возрастанию
        var allsteps = valves
            .SelectMany(v => v.Program)
            .Distinct()
            .OrderBy(t => t)
            .ToArray();

        // Times listed by several valves collapse into one step that switches all of them
        // together.
        foreach (var time in allsteps)
        {
            var tstep = new ValveStep
            {
                Time = time,
                Switches = new[]
                {
                    ValvePositionSwitch.DoNothing,
                    ValvePositionSwitch.DoNothing,
                    ValvePositionSwitch.DoNothing,
                    ValvePositionSwitch.DoNothing
                }
            };

            // Выбираем все клапаны, у которых в программе встречается данное время
            foreach (var valve in valves.Where(v => v.Program.Contains(time)).ToArray())
            {
                // Each listed time flips the valve: closed gives an open command and open gives a
                // close. Example: start 0 with times 1 and 3 gives open at 1 and close at 3.
                var switch_ = valve.ValvePositionSwitch == 0
                    ? ValvePositionSwitch.OpenMechanical
                    : ValvePositionSwitch.CloseMechanical;

                valve.ValvePositionSwitch = valve.ValvePositionSwitch == 0 ? 1 : 0;

                // Number must be 1 to 4, or the four-slot array throws.
                tstep.Switches[valve.Number - 1] = switch_;
            }

            result.Add(tstep);
        }

        return result;
    }

    /// <summary>
    /// Получить новые значения для отправляемых клапанов в текущий момент времени. Если вернуло
    /// true, значит нужно отправить данные <paramref name="data"/> на устройство
    /// </summary>
    /// <param name="time">Текущее время в программе</param>
    /// <param name="data">Данные для отправки на устройство</param>
    /// <returns>Флаг необходимости отправки</returns>
    public bool GetValvesData(double time, out byte[]? data)
    {
        data = null;

        if (!_isActive)
        {
            return false;
        }

        if (_program.Count == 0)
        {
            return false;
        }

        // Each step is sent once; after the last step nothing more is sent until a new manager is
        // built.
        if (_currentIndex >= _program.Count)
        {
            return false;
        }

        var step = _program[_currentIndex];

        // Only one step is given per call, so several overdue steps go out on successive calls in
        // order.
        if (time < step.Time)
        {
            return false;
        }

        data = step.Switches.Select(s => (byte)s).ToArray();

        _currentIndex++;

        return true;
    }
}
