namespace Ralbedor.Kernel.Common
{
    /// <summary>
    ///Тип расчета маршрута
    /// </summary>
    public enum ServiceRouteType
    {
        /// <summary>
        ///Без маршрута
        /// </summary>
        WithoutRoute = 1,
        /// <summary>
        ///Без маршрута с завершением в архив
        /// </summary>
        WithoutRouteWithArchive = 2,
        /// <summary>
        //Маршрутизация тола по секторам
        /// </summary>
        RouteWithCommonSectors = 3,
        /// <summary>
        //Маршрутизация тола только по занятым спесиефичным секторам
        /// </summary>
        RouteBusySectors = 4,
        /// <summary>
        //Маршрутизация тола по занятым спесиефичным секторам второго решера с учетом маршрута решера первой очереди 
        /// </summary>
        RouteSecondWindowGroupBusysSectorAndCommonSectors = 5,
    }
}
