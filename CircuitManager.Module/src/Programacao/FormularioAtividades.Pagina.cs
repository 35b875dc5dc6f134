namespace CircuitManager.Module.Programacao
{
    public static partial class FormularioAtividades
    {
        /// <summary>
        /// A página do formulário e da agenda. {{TITULO}} e {{DADOS}} (o FormularioDados em JSON) são
        /// trocados na geração; ao salvar, o script grava uma cópia desta mesma página com o JSON
        /// editado no lugar do original.
        /// </summary>
        private const string Pagina = """
<!DOCTYPE html>
<html lang="pt-BR">
<head>
<meta charset="utf-8">
<meta name="viewport" content="width=device-width, initial-scale=1">
<title>{{TITULO}}</title>
<style>
body{font-family:system-ui,-apple-system,"Segoe UI",Roboto,sans-serif;margin:0;background:#f3f4f6;color:#1f2328}
header{background:#2f4f7f;color:#fff;padding:14px 16px}
header h1{font-size:1.15em;margin:0}
header div{opacity:.85;font-size:.9em;margin-top:2px}
main{padding:6px 10px 90px;max-width:900px;margin:auto}
section{background:#fff;border-radius:10px;padding:10px 12px;margin:10px 0;box-shadow:0 1px 2px #0002}
h2{font-size:1.05em;margin:4px 0 8px;color:#2f4f7f}
h3{font-size:.95em;margin:10px 0 4px}
.item{border-top:1px solid #e4e6ea;padding:8px 0}
.cab{display:flex;gap:8px;align-items:center;font-weight:600}
.cab .dia{flex:1}
label{display:block;font-size:.8em;color:#5f6670;margin-top:6px}
input,select,textarea{width:100%;box-sizing:border-box;font:inherit;font-size:1rem;padding:6px;border:1px solid #c8ccd2;border-radius:6px;background:#fff}
textarea{min-height:64px}
.grade{display:grid;grid-template-columns:repeat(auto-fit,minmax(150px,1fr));gap:0 10px}
.orientacao{background:#eef3fa;border-left:3px solid #2f4f7f;padding:6px 8px;font-size:.85em;white-space:pre-wrap}
.check{display:flex;gap:6px;align-items:center;font-size:.9em;color:#1f2328}
.check input{width:auto}
button{font:inherit;border:0;border-radius:6px;padding:7px 12px;background:#2f4f7f;color:#fff;cursor:pointer}
button.leve{background:#e4e6ea;color:#1f2328}
.barra{position:fixed;bottom:0;left:0;right:0;background:#fff;box-shadow:0 -1px 4px #0003;padding:10px;display:flex;gap:8px;justify-content:center}
.muted{color:#6b7280;font-size:.85em}
.hora{font-variant-numeric:tabular-nums;min-width:3.2em;color:#2f4f7f}
.agenda .item{display:flex;gap:10px;align-items:flex-start}
.agenda .texto{flex:1}
a{color:#2f4f7f}
</style>
</head>
<body>
<header><h1 id="titulo"></h1><div id="sub"></div></header>
<main id="app"></main>
<div class="barra" id="barra"></div>
<script type="application/json" id="formulario-dados">{{DADOS}}</script>
<script>
'use strict';
// The page as it came, to write a copy of it with the edited data.
const MODELO = '<!DOCTYPE html>\n' + document.documentElement.outerHTML;
const D = JSON.parse(document.getElementById('formulario-dados').textContent);
const DIAS = ['Domingo','Segunda-feira','Terça-feira','Quarta-feira','Quinta-feira','Sexta-feira','Sábado'];
const ICONES = {hospedagem:'🏠', documento:'📄', video:'🎬', aviso:'⚠️', pendencia:'📌'};
let alterado = false;

function el(tag, atributos, ...filhos) {
  const e = document.createElement(tag);
  for (const k in atributos || {}) {
    if (k.startsWith('on')) e[k] = atributos[k]; else if (k === 'class') e.className = atributos[k]; else e.setAttribute(k, atributos[k]);
  }
  for (const f of filhos) if (f != null && f !== '') e.append(f);
  return e;
}
function data(s) { return s ? new Date(s.substring(0, 10) + 'T12:00:00').toLocaleDateString('pt-BR', {day:'2-digit', month:'2-digit'}) : ''; }
function dia(item) { return DIAS[item.Dia] + (item.Data ? ' · ' + data(item.Data) : ''); }
function mapa(endereco) { return endereco ? el('a', {href: 'https://www.google.com/maps/search/?api=1&query=' + encodeURIComponent(endereco), target: '_blank'}, endereco) : null; }
function mudou() { alterado = true; }
function campo(obj, prop, rotulo, tipo) {
  const e = tipo === 'area' ? el('textarea') : el('input', {type: tipo || 'text'});
  e.value = obj[prop] == null ? '' : obj[prop];
  e.oninput = () => { obj[prop] = e.value === '' ? null : e.value; mudou(); };
  return el('label', null, rotulo, e);
}
function escolha(obj, prop, rotulo, opcoes) {
  const e = el('select', null, el('option', {value: ''}, '—'), ...opcoes.map((o, i) => el('option', {value: String(i)}, o)));
  e.value = obj[prop] == null ? '' : String(obj[prop]);
  e.onchange = () => { obj[prop] = e.value === '' ? null : Number(e.value); mudou(); };
  return el('label', null, rotulo, e);
}
function caixa(obj, prop, rotulo) {
  const e = el('input', {type: 'checkbox'});
  e.checked = !!obj[prop];
  e.onchange = () => { obj[prop] = e.checked; mudou(); };
  return el('label', {class: 'check'}, e, rotulo);
}
function remover(lista, item, no) {
  return el('button', {class: 'leve', title: 'Remover', onclick: () => {
    if (!confirm('Remover esta linha?')) return;
    lista.splice(lista.indexOf(item), 1);
    if (!item.Nova) D.Removidos.push(item.Id);
    no.remove(); mudou();
  }}, '✕');
}
function novoId() {
  if (crypto.randomUUID) return crypto.randomUUID();
  const b = crypto.getRandomValues(new Uint8Array(16)); b[6] = b[6] & 15 | 64; b[8] = b[8] & 63 | 128;
  const h = [...b].map(x => x.toString(16).padStart(2, '0')).join('');
  return `${h.slice(0,8)}-${h.slice(8,12)}-${h.slice(12,16)}-${h.slice(16,20)}-${h.slice(20)}`;
}
function secao(titulo, ...filhos) { const s = el('section', null, el('h2', null, titulo), ...filhos); app.append(s); return s; }
function linhas(s, lista, montar) {
  for (const item of lista) {
    const no = el('div', {class: 'item'});
    no.append(el('div', {class: 'cab'}, el('span', {class: 'dia'}, dia(item)), remover(lista, item, no)), ...montar(item));
    s.append(no);
  }
}
function casal(c) { return c === 1 ? [D.IrmaoAcompanhante, D.IrmaAcompanhante] : [D.Irmao, D.Irma]; }
function pessoa(e) { return casal(e.Casal)[e.Pessoa] || (e.Pessoa === 1 ? 'Irmã' : 'Irmão'); }

const app = document.getElementById('app');
document.getElementById('titulo').textContent = `${D.Congregacao}${D.Numero ? ' (nº ' + D.Numero + ')' : ''}`;
document.getElementById('sub').textContent = (D.Completo ? 'Informações da visita · ' : 'Agenda · ') + D.Periodo + (D.Superintendente ? ' · ' + D.Superintendente : '');

function formulario() {
  app.append(el('p', {class: 'muted'}, 'Preencha o que faltar e toque em “Salvar” ou “Compartilhar” para devolver este arquivo ao superintendente de circuito.'));
  const r = D.Reunioes;
  secao('Reuniões da congregação', el('div', {class: 'grade'},
    escolha(r, 'MeioDia', 'Meio de semana', DIAS), campo(r, 'MeioHora', 'Horário', 'time'),
    escolha(r, 'FimDia', 'Fim de semana', DIAS), campo(r, 'FimHora', 'Horário', 'time')));
  linhas(secao('Serviço de campo'), D.Campo, c => [el('div', {class: 'grade'}, campo(c, 'Hora', 'Horário', 'time'), campo(c, 'Local', 'Local de saída'))]);
  linhas(secao('Pastoreios'), D.Pastoreios, p => [el('div', {class: 'grade'}, campo(p, 'Hora', 'Horário', 'time'), campo(p, 'Acompanhante', 'Ancião que acompanha'),
    campo(p, 'Publicador', 'Publicador'), campo(p, 'Local', 'Local de encontro'), campo(p, 'Endereco', 'Endereço')), campo(p, 'Comentarios', 'Comentários', 'area')]);
  for (const c of [...new Set(D.Estudos.map(e => e.Casal))]) {
    for (const p of [0, 1]) {
      const lista = D.Estudos.filter(e => e.Casal === c && e.Pessoa === p);
      if (!lista.length) continue;
      const s = secao('Estudos com ' + pessoa(lista[0]));
      for (const e of lista) {
        const no = el('div', {class: 'item'});
        no.append(el('div', {class: 'cab'}, el('span', {class: 'dia'}, dia(e)), remover(D.Estudos, e, no)),
          el('div', {class: 'grade'}, campo(e, 'Hora', 'Horário', 'time'), campo(e, 'Publicador', 'Publicador'), campo(e, 'Telefone', 'Telefone', 'tel'),
            campo(e, 'Publicacao', 'Publicação'), campo(e, 'Local', 'Local de encontro'), campo(e, 'Endereco', 'Endereço')));
        s.append(no);
      }
    }
  }
  linhas(secao('Refeições e hospedagem'), D.Refeicoes, f => [el('div', {class: 'grade'}, campo(f, 'Hora', 'Horário', 'time'), campo(f, 'Anfitriao', 'Anfitrião'),
    campo(f, 'Telefone', 'Telefone', 'tel'), campo(f, 'Endereco', 'Endereço'), campo(f, 'Observacao', 'Observação'))]);

  const o = D.Orientacoes || {};
  app.append(el('h2', {style: 'margin:18px 2px 0'}, 'Para os anciãos (confidencial)'));
  const pauta = secao('Pauta para a reunião com os anciãos', o.Pauta ? el('div', {class: 'orientacao'}, o.Pauta) : null);
  const itemPauta = p => { const no = el('div', {class: 'item'}); no.append(el('div', {class: 'cab'}, el('span', {class: 'dia'}, 'Assunto'), remover(D.Pauta, p, no)),
    campo(p, 'Assunto', 'Assunto', 'area'), el('div', {class: 'grade'}, campo(p, 'Fonte', 'Fonte da matéria'), campo(p, 'QuemSugeriu', 'Quem sugeriu?'))); return no; };
  const listaPauta = el('div', null, ...D.Pauta.map(itemPauta));
  pauta.append(listaPauta, el('button', {class: 'leve', onclick: () => { const p = {Id: novoId(), Nova: true}; D.Pauta.push(p); listaPauta.append(itemPauta(p)); mudou(); }}, '+ Acrescentar assunto'));

  const rec = secao('Recomendações de anciãos e servos', o.Recomendacoes ? el('div', {class: 'orientacao'}, o.Recomendacoes) : null);
  const itemRec = p => { const no = el('div', {class: 'item'}); no.append(el('div', {class: 'cab'}, el('span', {class: 'dia'}, 'Recomendação'), remover(D.Recomendacoes, p, no)),
    el('div', {class: 'grade'}, campo(p, 'Nome', 'Nome completo'), campo(p, 'Nascimento', 'Data de nascimento', 'date'), campo(p, 'Batismo', 'Data de batismo', 'date'),
      escolha(p, 'Para', 'Ancião ou servo', ['Ancião', 'Servo ministerial']), escolha(p, 'Tipo', 'Tipo', ['Designação', 'Cancelamento', 'Renúncia'])),
    el('div', {class: 'grade'}, caixa(p, 'Casado', 'Casado?'), caixa(p, 'Filhos', 'Possui filhos?'), caixa(p, 'Adoracao', 'Faz adoração em família?'),
      caixa(p, 'RecomendadoAntes', 'Já foi recomendado antes?'), caixa(p, 'Removido', 'Já foi removido?')),
    campo(p, 'Descricao', 'Descrição', 'area')); return no; };
  const listaRec = el('div', null, ...D.Recomendacoes.map(itemRec));
  rec.append(listaRec, el('button', {class: 'leve', onclick: () => { const p = {Id: novoId(), Nova: true}; D.Recomendacoes.push(p); listaRec.append(itemRec(p)); mudou(); }}, '+ Acrescentar recomendação'));

  secao('Última visita', o.UltimaVisita ? el('div', {class: 'orientacao'}, o.UltimaVisita) : null, campo(D, 'UltimaVisita', 'Sugestões da última visita e o que já puseram em prática', 'area'));
  if ((o.Lembretes || []).length)
    secao('Lembretes', ...o.Lembretes.map(l => el('div', {class: 'item'}, el('div', {class: 'cab'}, (ICONES[l.icone] || '📌') + ' ' + (l.Titulo || '')), el('div', {class: 'muted'}, l.Texto || ''))));
}

function comentar(titulo) {
  const texto = prompt('Comentário sobre: ' + titulo);
  if (!texto) return;
  const mensagem = `${D.Congregacao} (${D.Periodo}) · ${titulo}: ${texto}`;
  if (navigator.share) navigator.share({text: mensagem}).catch(() => {});
  else window.open('https://wa.me/?text=' + encodeURIComponent(mensagem), '_blank');
}
function agenda() {
  const itens = [];
  const reuniao = (d, h, nome) => { if (d != null) itens.push({Dia: d, Hora: h, Titulo: nome}); };
  reuniao(D.Reunioes.MeioDia, D.Reunioes.MeioHora, 'Reunião do meio de semana');
  reuniao(D.Reunioes.FimDia, D.Reunioes.FimHora, 'Reunião do fim de semana');
  for (const c of D.Campo) itens.push({Dia: c.Dia, Hora: c.Hora, Titulo: 'Serviço de campo', Detalhe: c.Local});
  for (const e of D.Estudos) itens.push({Dia: e.Dia, Hora: e.Hora, Titulo: 'Estudo · ' + pessoa(e), Detalhe: [e.Publicador, e.Telefone, e.Publicacao, e.Local].filter(x => x).join(' · '), Endereco: e.Endereco});
  for (const r of D.Refeicoes) itens.push({Dia: r.Dia, Hora: r.Hora, Titulo: r.Observacao || 'Refeição', Detalhe: [r.Anfitriao, r.Telefone].filter(x => x).join(' · '), Endereco: r.Endereco});
  const inicio = new Date(D.Inicio.substring(0, 10) + 'T12:00:00');
  for (let i = 0; i < 6; i++) {
    const d = new Date(inicio); d.setDate(d.getDate() + i);
    const doDia = itens.filter(x => x.Dia === d.getDay()).sort((a, b) => (a.Hora || '99').localeCompare(b.Hora || '99'));
    if (!doDia.length) continue;
    const s = secao(DIAS[d.getDay()] + ' · ' + d.toLocaleDateString('pt-BR', {day: '2-digit', month: '2-digit'}));
    s.classList.add('agenda');
    for (const x of doDia) {
      const titulo = `${DIAS[x.Dia]} ${x.Hora || ''} · ${x.Titulo}`;
      s.append(el('div', {class: 'item'}, el('div', {class: 'hora'}, x.Hora || '—'),
        el('div', {class: 'texto'}, el('div', null, el('b', null, x.Titulo)), x.Detalhe ? el('div', {class: 'muted'}, x.Detalhe) : null, x.Endereco ? el('div', {class: 'muted'}, mapa(x.Endereco)) : null),
        el('button', {class: 'leve', onclick: () => comentar(titulo)}, 'Comentar')));
    }
  }
}

function pagina() {
  D.PreenchidoEm = new Date().toISOString();
  const json = JSON.stringify(D).replace(/</g, '\\u003c');
  const marca = 'id="formulario-dados">';
  const i = MODELO.indexOf(marca) + marca.length, f = MODELO.indexOf('<\/script>', i);
  return MODELO.substring(0, i) + json + MODELO.substring(f);
}
function arquivo() {
  let nome = decodeURIComponent(location.pathname.split('/').pop() || '');
  if (!/\.html?$/i.test(nome)) nome = 'Informações da Visita.html';
  return new File([pagina()], nome, {type: 'text/html'});
}
function baixar() {
  const f = arquivo(), a = el('a', {href: URL.createObjectURL(f), download: f.name});
  document.body.append(a); a.click(); a.remove(); alterado = false;
}
async function compartilhar() {
  const f = arquivo();
  if (navigator.canShare && navigator.canShare({files: [f]})) {
    try { await navigator.share({files: [f], title: document.title}); alterado = false; } catch (e) { }
  } else baixar();
}

if (D.Completo) {
  formulario();
  const barra = document.getElementById('barra');
  barra.append(el('button', {onclick: baixar}, 'Salvar'));
  if (navigator.share) barra.append(el('button', {onclick: compartilhar}, 'Compartilhar'));
  window.addEventListener('beforeunload', e => { if (alterado) { e.preventDefault(); e.returnValue = ''; } });
} else {
  agenda();
  document.getElementById('barra').remove();
}
</script>
</body>
</html>
""";
    }
}
