// The library's Power BI module (DashboardView imports ./_content/SharedUI/interop.js): shows the
// report at its embed address in the container. The address and token come from api/powerbi/report;
// a filtered report gets its table and column in the address.
function show(containerId, embedUrl, accessToken, query) {
    const container = document.getElementById(containerId);
    if (!container) return;
    const url = new URL(embedUrl, document.baseURI);
    for (const [name, value] of Object.entries(query)) {
        if (value !== undefined && value !== null && value !== '') url.searchParams.set(name, value);
    }
    const frame = document.createElement('iframe');
    frame.src = url.toString();
    frame.title = 'Power BI';
    frame.style.cssText = 'width:100%;height:100%;border:0;';
    container.replaceChildren(frame);
}

export function embedReport(containerId, reportId, embedUrl, accessToken, filterPaneEnabled) {
    show(containerId, embedUrl, accessToken, { reportId, token: accessToken, filterPaneEnabled });
}

export function embedReportFilters(containerId, reportId, embedUrl, accessToken, oid, table, column, filterPaneEnabled) {
    show(containerId, embedUrl, accessToken, { reportId, token: accessToken, filter: `${table}/${column} eq ${oid}`, filterPaneEnabled });
}
