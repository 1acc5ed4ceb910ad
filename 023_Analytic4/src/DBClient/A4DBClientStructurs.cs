/*
 * InjectionPart.Create builds the partial injection that UpdateInjectionPart sends: it copies the
 * id and method, creates an A4MethodInfo when there is none, then sets the method's id and
 * calibration-level id. A4S_TimeResponse turns the millisecond count returned by A4DBClient.Time
 * into a UTC DateTime; for example, 86,400,000 ms gives one day past the epoch.
 */
using Analytic4.Model;
using System;

namespace Analytic4.DBClient
{
    public class InjectionPart
    {
        public static InjectionPart Create(A4InjectionData data, int methodId, string gradLevelId)
        {
            var res = new InjectionPart();
            res.id = data.id.Value;
            res.method = data.method;
            if (res.method == null)
            {
                res.method = new A4MethodInfo();
            }

            res.method.id = methodId;
            res.method.gradlevel_id = gradLevelId;
            return res;
        }

        public int id { get; set; }

        public A4MethodInfo method { get; set; }
    }

    public class A4S_TimeResponse
    {
        public ulong time { get; set; }//Время в миллисекундах, прошедшее с 1 января 1970 года, 00:00:00 UTC

        public DateTime DateTime
        {
            get
            {
                var origin = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);
                origin = origin.AddMilliseconds(time);
                return origin;
            }
        }
    }
}
